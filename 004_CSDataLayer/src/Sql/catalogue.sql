-- Catalogue: the same SQL serves PostgreSQL and Oracle. Names: SpecName (StringType 3) is written per entity,
-- module names come from their PK, and the other string types are copied from SpecName at the end.
INSERT INTO Languages (Id, Code) VALUES (1, 'ru-RU');
INSERT INTO Languages (Id, Code) VALUES (2, 'en-US');

-- Id, PK, SchemeName, SpecFullName, SpecShortName, Width, Height, Weight, Bolts
INSERT INTO BlocksTemplates (Id, PK, SchemeName, SpecFullName, SpecShortName, Width, Height, Weight, Bolts) VALUES (1, 'Б120', 'Б120', 'Блок компрессионный 120', 'Блок 120', 120, 30, 1.45, 2);
INSERT INTO BlocksTemplates (Id, PK, SchemeName, SpecFullName, SpecShortName, Width, Height, Weight, Bolts) VALUES (2, 'Б60', 'Б60', 'Блок компрессионный 60', 'Блок 60', 60, 30, 0.75, 1);

INSERT INTO AssemblyMethods (Id, PK, IsRVO, IsStripRequried) VALUES (1, 'WELD', 0, 0);
INSERT INTO AssemblyMethods (Id, PK, IsRVO, IsStripRequried) VALUES (2, 'BOLT', 0, 1);
INSERT INTO AssemblyMethods (Id, PK, IsRVO, IsStripRequried) VALUES (3, 'RVO', 1, 1);

-- Type: 0 Normal, 1 Strength, 2 Round, 3 RoundingStrength, 4 Pedestal, 5 AutoMount; SubType: 0 NotRounded, 1 R20_30, 2 R40_50, 3 R40_56. A round frame has a flange when its margin is not empty.
INSERT INTO FramesTemplates VALUES (1, 'РВМ 1', 0, 0, 1, 3, 5, 20, 20, 40, 40, 40, 40, 0, 100, 10, 10, 10, 10, 20, 20, 20, 20, 20, 14, 20, 0, 0, 120, 150, 120, 120, 1, 122, 152, 1, 1);
INSERT INTO FramesTemplates VALUES (2, 'РВМ 2', 0, 0, 2, 3, 5, 20, 20, 40, 40, 40, 40, 0, 100, 10, 10, 10, 10, 20, 20, 20, 20, 20, 14, 20, 0, 0, 60, 150, 60, 120, 1, 62, 152, 2, 1);
INSERT INTO FramesTemplates VALUES (3, 'РВМ У 1', 1, 0, 1, 3, 5, 30, 30, 30, 30, 30, 30, 0, 100, 10, 10, 10, 10, 20, 20, 20, 20, 20, 0, 0, 0, 0, 120, 150, 120, 120, 1, 122, 152, 1, 1);
INSERT INTO FramesTemplates VALUES (4, 'РВМ УР20 1 Р30', 3, 1, 1, 3, 5, 30, 30, 30, 30, 30, 30, 0, 100, 10, 10, 10, 10, 20, 20, 20, 20, 20, 0, 0, 20, 30, 120, 150, 120, 120, 1, 122, 152, 1, 1);
INSERT INTO FramesTemplates VALUES (5, 'МКС 100, фланец', 2, 0, 100, 1, 1, 0, 0, 30, 30, 30, 30, 50, 100, 0, 0, 0, 0, 0, 0, 0, 0, 0, 10, 15, 0, 0, 100, 100, 100, 100, 1, 100, 100, NULL, 1);
INSERT INTO FramesTemplates VALUES (6, 'МКС 70, вварная', 2, 0, 70, 1, 1, 0, 0, 0, 0, 0, 0, 20, 70, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 70, 70, 70, 70, 1, 70, 70, NULL, 1);
INSERT INTO FramesTemplates VALUES (7, 'РВМ О 1', 4, 0, 1, 3, 5, 20, 20, 40, 40, 40, 40, 0, 100, 10, 10, 10, 10, 20, 20, 20, 20, 20, 0, 0, 0, 0, 120, 150, 120, 120, 1, 122, 152, 1, 1);
INSERT INTO FramesTemplates VALUES (8, 'РВМ А 1', 5, 0, 1, 3, 5, 20, 20, 40, 40, 40, 40, 0, 100, 10, 10, 10, 10, 20, 20, 20, 20, 20, 0, 0, 0, 0, 120, 150, 120, 120, 1, 122, 152, 1, 1);
INSERT INTO FramesTemplates VALUES (9, 'РВМ УР40 1 Р50', 3, 2, 1, 3, 5, 30, 30, 30, 30, 30, 30, 0, 100, 10, 10, 10, 10, 20, 20, 20, 20, 20, 0, 0, 40, 50, 120, 150, 120, 120, 1, 122, 152, 1, 1);
INSERT INTO FramesTemplates VALUES (10, 'РВМ УР40 1 Р56', 3, 3, 1, 3, 5, 30, 30, 30, 30, 30, 30, 0, 100, 10, 10, 10, 10, 20, 20, 20, 20, 20, 0, 0, 40, 56, 120, 150, 120, 120, 1, 122, 152, 1, 1);

INSERT INTO FrameAssemblyMethods VALUES (1, 1);
INSERT INTO FrameAssemblyMethods VALUES (1, 2);
INSERT INTO FrameAssemblyMethods VALUES (1, 3);
INSERT INTO FrameAssemblyMethods VALUES (2, 1);
INSERT INTO FrameAssemblyMethods VALUES (2, 2);
INSERT INTO FrameAssemblyMethods VALUES (2, 3);
INSERT INTO FrameAssemblyMethods VALUES (3, 1);
INSERT INTO FrameAssemblyMethods VALUES (3, 3);
INSERT INTO FrameAssemblyMethods VALUES (4, 1);
INSERT INTO FrameAssemblyMethods VALUES (4, 3);
INSERT INTO FrameAssemblyMethods VALUES (5, 2);
INSERT INTO FrameAssemblyMethods VALUES (6, 1);
INSERT INTO FrameAssemblyMethods VALUES (7, 1);
INSERT INTO FrameAssemblyMethods VALUES (7, 2);
INSERT INTO FrameAssemblyMethods VALUES (8, 2);
INSERT INTO FrameAssemblyMethods VALUES (9, 1);
INSERT INTO FrameAssemblyMethods VALUES (9, 3);
INSERT INTO FrameAssemblyMethods VALUES (10, 1);
INSERT INTO FrameAssemblyMethods VALUES (10, 3);

-- Id, PK, AvailableTypes (1 cap, 2 sealing), SizeX, SizeY, WeightCAP, WeightSealing, RangeLower, RangeUpper, RoundingRadius, ExcludeSize
INSERT INTO ModulesTemplates VALUES (1, 'M20', 3, 20, 20, 0.03, 0.025, 3, 10, 0, 0, 1);
INSERT INTO ModulesTemplates VALUES (2, 'M30', 3, 30, 30, 0.065, 0.055, 10, 18, 0, 0, 1);
INSERT INTO ModulesTemplates VALUES (3, 'M40', 3, 40, 40, 0.115, 0.1, 16, 28, 0, 0, 1);
INSERT INTO ModulesTemplates VALUES (4, 'M60', 3, 60, 60, 0.26, 0.22, 26, 44, 0, 0, 1);
INSERT INTO ModulesTemplates VALUES (5, 'M90', 3, 90, 90, 0.585, 0.5, 42, 66, 0, 0, 1);
INSERT INTO ModulesTemplates VALUES (6, 'M120', 3, 120, 120, 1.04, 0.88, 64, 90, 0, 0, 1);
INSERT INTO ModulesTemplates VALUES (7, 'M40U', 2, 40, 40, 0.115, 0.1, 10, 30, 0, 0, 1);
INSERT INTO ModulesTemplates VALUES (8, 'S120x10', 1, 120, 10, 0.052, 0, 0, 0, 0, 0, 1);
INSERT INTO ModulesTemplates VALUES (9, 'S60x10', 1, 60, 10, 0.026, 0, 0, 0, 0, 0, 1);
INSERT INTO ModulesTemplates VALUES (10, 'S10', 1, 10, 10, 0.004, 0, 0, 0, 0, 0, 1);
INSERT INTO ModulesTemplates VALUES (11, 'R20', 1, 20, 20, 0.03, 0, 0, 0, 20, 6, 1);
INSERT INTO ModulesTemplates VALUES (12, 'R40', 1, 40, 40, 0.115, 0, 0, 0, 40, 12, 1);

-- ProductTypes / DefaultProducts bits: 1 RVM, 2 RVO, 4 anchor, 8 block, 16 RVMU, 32 round flange, 64 round welding
INSERT INTO Materials VALUES (1, 'Ст3', 1, 127, 127, 1);
INSERT INTO Materials VALUES (2, '12Х18Н10Т', 1, 127, 0, 1);
INSERT INTO Materials VALUES (3, 'АМг5', 0, 11, 0, 1);

INSERT INTO Assemblies (Id, Name, FirstSideId, SecondSideId) VALUES (1, 'WELD-WELD', 1, 1);
INSERT INTO Assemblies (Id, Name, FirstSideId, SecondSideId) VALUES (2, 'WELD-RVO', 1, 3);
INSERT INTO Assemblies (Id, Name, FirstSideId, SecondSideId) VALUES (3, 'BOLT-BOLT', 2, 2);
INSERT INTO Assemblies (Id, Name, FirstSideId, SecondSideId) VALUES (4, 'BOLT-RVO', 2, 3);

INSERT INTO FrameWeights VALUES (1, NULL, 6, 3.2, 4.5, 2.4);
INSERT INTO FrameWeights VALUES (1, 3, 2.1, 1.1, 1.6, 0.8);
INSERT INTO FrameWeights VALUES (2, NULL, 4, 1.9, 3, 1.4);
INSERT INTO FrameWeights VALUES (3, NULL, 8, 4.1, 5.5, 2.9);
INSERT INTO FrameWeights VALUES (4, NULL, 8.5, 4.3, 5.8, 3);
INSERT INTO FrameWeights VALUES (5, NULL, 3.6, 0, 2.2, 0);
INSERT INTO FrameWeights VALUES (6, NULL, 1.8, 0, 0, 0);
INSERT INTO FrameWeights VALUES (7, NULL, 7, 3.5, 4.5, 2.4);
INSERT INTO FrameWeights VALUES (8, NULL, 6.5, 3.3, 4.5, 2.4);
INSERT INTO FrameWeights VALUES (9, NULL, 9, 4.5, 6, 3.1);
INSERT INTO FrameWeights VALUES (10, NULL, 9.2, 4.6, 6.1, 3.2);

-- TableName, EntityId, LanguageId, StringType, Param, Value; frame names take {0} = columns, {1} = rows
INSERT INTO Translations VALUES ('FramesTemplates', 1, 1, 3, 0, 'Рама РВМ 1 {0}x{1}');
INSERT INTO Translations VALUES ('FramesTemplates', 1, 2, 3, 0, 'Frame RVM 1 {0}x{1}');
INSERT INTO Translations VALUES ('FramesTemplates', 2, 1, 3, 0, 'Рама РВМ 2 {0}x{1}');
INSERT INTO Translations VALUES ('FramesTemplates', 2, 2, 3, 0, 'Frame RVM 2 {0}x{1}');
INSERT INTO Translations VALUES ('FramesTemplates', 3, 1, 3, 0, 'Рама усиленная РВМ У 1 {0}x{1}');
INSERT INTO Translations VALUES ('FramesTemplates', 3, 2, 3, 0, 'Reinforced frame RVM U 1 {0}x{1}');
INSERT INTO Translations VALUES ('FramesTemplates', 4, 1, 3, 0, 'Рама усиленная со скруглением РВМ УР20 1 Р30 {0}x{1}');
INSERT INTO Translations VALUES ('FramesTemplates', 4, 2, 3, 0, 'Reinforced rounded frame RVM UR20 1 R30 {0}x{1}');
INSERT INTO Translations VALUES ('FramesTemplates', 5, 1, 3, 0, 'Рама круглая МКС 100, фланец');
INSERT INTO Translations VALUES ('FramesTemplates', 5, 2, 3, 0, 'Round frame MKS 100, flange');
INSERT INTO Translations VALUES ('FramesTemplates', 6, 1, 3, 0, 'Рама круглая МКС 70, вварная');
INSERT INTO Translations VALUES ('FramesTemplates', 6, 2, 3, 0, 'Round frame MKS 70, welded');
INSERT INTO Translations VALUES ('FramesTemplates', 7, 1, 3, 0, 'Рама на опоре РВМ О 1 {0}x{1}');
INSERT INTO Translations VALUES ('FramesTemplates', 7, 2, 3, 0, 'Pedestal frame RVM O 1 {0}x{1}');
INSERT INTO Translations VALUES ('FramesTemplates', 8, 1, 3, 0, 'Рама для автомонтажа РВМ А 1 {0}x{1}');
INSERT INTO Translations VALUES ('FramesTemplates', 8, 2, 3, 0, 'Auto-mount frame RVM A 1 {0}x{1}');
INSERT INTO Translations VALUES ('FramesTemplates', 9, 1, 3, 0, 'Рама усиленная со скруглением РВМ УР40 1 Р50 {0}x{1}');
INSERT INTO Translations VALUES ('FramesTemplates', 9, 2, 3, 0, 'Reinforced rounded frame RVM UR40 1 R50 {0}x{1}');
INSERT INTO Translations VALUES ('FramesTemplates', 10, 1, 3, 0, 'Рама усиленная со скруглением РВМ УР40 1 Р56 {0}x{1}');
INSERT INTO Translations VALUES ('FramesTemplates', 10, 2, 3, 0, 'Reinforced rounded frame RVM UR40 1 R56 {0}x{1}');
INSERT INTO Translations VALUES ('BlocksTemplates', 1, 1, 3, 0, 'Блок компрессионный 120');
INSERT INTO Translations VALUES ('BlocksTemplates', 1, 2, 3, 0, 'Compression block 120');
INSERT INTO Translations VALUES ('BlocksTemplates', 2, 1, 3, 0, 'Блок компрессионный 60');
INSERT INTO Translations VALUES ('BlocksTemplates', 2, 2, 3, 0, 'Compression block 60');
INSERT INTO Translations VALUES ('Materials', 1, 1, 3, 0, 'сталь Ст3');
INSERT INTO Translations VALUES ('Materials', 1, 2, 3, 0, 'steel St3');
INSERT INTO Translations VALUES ('Materials', 2, 1, 3, 0, 'сталь 12Х18Н10Т');
INSERT INTO Translations VALUES ('Materials', 2, 2, 3, 0, 'stainless steel 12Kh18N10T');
INSERT INTO Translations VALUES ('Materials', 3, 1, 3, 0, 'сплав АМг5');
INSERT INTO Translations VALUES ('Materials', 3, 2, 3, 0, 'alloy AMg5');
INSERT INTO Translations VALUES ('AssemblyMethods', 1, 1, 3, 0, 'Вварка');
INSERT INTO Translations VALUES ('AssemblyMethods', 1, 2, 3, 0, 'Welding');
INSERT INTO Translations VALUES ('AssemblyMethods', 2, 1, 3, 0, 'Болтовое крепление');
INSERT INTO Translations VALUES ('AssemblyMethods', 2, 2, 3, 0, 'Bolting');
INSERT INTO Translations VALUES ('AssemblyMethods', 3, 1, 3, 0, 'Ответная рама РВО');
INSERT INTO Translations VALUES ('AssemblyMethods', 3, 2, 3, 0, 'Return frame RVO');
INSERT INTO Translations VALUES ('Assemblies', 1, 1, 3, 0, 'Вварка + вварка');
INSERT INTO Translations VALUES ('Assemblies', 1, 2, 3, 0, 'Welding + welding');
INSERT INTO Translations VALUES ('Assemblies', 2, 1, 3, 0, 'Вварка + РВО');
INSERT INTO Translations VALUES ('Assemblies', 2, 2, 3, 0, 'Welding + return frame');
INSERT INTO Translations VALUES ('Assemblies', 3, 1, 3, 0, 'Болт + болт');
INSERT INTO Translations VALUES ('Assemblies', 3, 2, 3, 0, 'Bolting + bolting');
INSERT INTO Translations VALUES ('Assemblies', 4, 1, 3, 0, 'Болт + РВО');
INSERT INTO Translations VALUES ('Assemblies', 4, 2, 3, 0, 'Bolting + return frame');
-- module names per module type (Param 1 cap, 2 sealing)
INSERT INTO Translations SELECT 'ModulesTemplates', m.Id, l.Id, 3, 1, CASE l.Code WHEN 'ru-RU' THEN 'Модуль-заглушка ' ELSE 'Stub module ' END || m.PK FROM ModulesTemplates m CROSS JOIN Languages l;
INSERT INTO Translations SELECT 'ModulesTemplates', m.Id, l.Id, 3, 2, CASE l.Code WHEN 'ru-RU' THEN 'Модуль уплотнительный ' ELSE 'Sealing module ' END || m.PK FROM ModulesTemplates m CROSS JOIN Languages l;
-- SchemeName (0) keeps the {0}x{1} of frames; AppUIName (1) and ShortSpecName (2) drop it
INSERT INTO Translations SELECT TableName, EntityId, LanguageId, 0, Param, Value FROM Translations WHERE StringType = 3;
INSERT INTO Translations SELECT TableName, EntityId, LanguageId, 1, Param, REPLACE(Value, ' {0}x{1}', '') FROM Translations WHERE StringType = 3;
INSERT INTO Translations SELECT TableName, EntityId, LanguageId, 2, Param, REPLACE(Value, ' {0}x{1}', '') FROM Translations WHERE StringType = 3;
