/*
 * Builds a localized bill of materials for a whole project or a single transit. genInfo gathers
 * SpecEntity rows into a Counter in a fixed order: frames, return frames, modules, blocks, anchor
 * plates, sealing tape and grease. Most counts are scaled by each transit's AssemblyCoeff.
 * convertInfo then turns each counted row into a "title: count unit weight" line and sums the
 * total weight. SpecEntity compares and hashes by title alone. The project overload also adds a
 * clamping-device row for each distinct block template when the project uses clamping devices.
 */
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.Model;
using CS.BusinessLayer.ParamTables;
using CS.DataLayer;
using CS.Engine;
using CS.Engine.Containers;
using Prop = CableSystem.Properties.Specification;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CableSystem.Reporting {
    internal static class Specification {
        public static IList<string> GetInfo(Project project, out decimal totalWeight, Language language) {
            Counter<SpecEntity> info = genInfo(project.ActiveTransits, language);

            // Records templates already handled, so each distinct block template adds at most one
            // clamping-device row.
            var blockTemplates = new List<BlockTemplate>();
            foreach (var transit in project.ActiveTransits) {
                var bTemplate = transit.Template.SectionTemplate.BlockTemplate;
                if (bTemplate != null && !blockTemplates.Contains(bTemplate)) {
                    blockTemplates.Add(bTemplate);

                    if (project.UseClampingDevice) {
                        var entity = new SpecEntity {
                            Title = String.Format(Prop.ResourceManager.GetString(language.GetLocalizedResId("CLAMPING_DEVICE_FORMAT")),
                                                  bTemplate.Width),
                            Weight = bTemplate.WeightClampingDevice
                        };
                        info.Add(entity);
                    }
                }
            }

            totalWeight = 0.0m;
            return convertInfo(info, out totalWeight, language);
        }

        public static IList<string> GetInfo(Transit transit, out decimal totalWeight, Language language) {
            // The single-transit overload never adds clamping-device rows.
            return convertInfo(genInfo(new List<Transit>() {transit}, language), out totalWeight, language);
        }
        
        private static Counter<SpecEntity> genInfo(IList<Transit> transits, Language language) {
            var info = new Counter<SpecEntity>();

            foreach (var transit in transits) {
                var entity = new SpecEntity {
                    Title = String.Format(transit.GetFrameName(true, language))
                };
                // The frame weight comes from the stored frame configuration for the frame
                // material.
                entity.SetWeight(transit, false);

                info.Add(entity, transit.AssemblyCoeff);
            }

            foreach (var transit in transits) {
                // A return-frame row is added only when the assembly's second side is an RVO. Its
                // weight is looked up with the RVO material.
                if (transit.Assembly != null && transit.Assembly.SecondSide.IsRVO) {
                    var entity = new SpecEntity {
                        Title = String.Format(Prop.ResourceManager.GetString(language.GetLocalizedResId("RETURN_FRAME")),
                                              transit.GetRVOName(true, language))
                    };
                    entity.SetWeight(transit, true);

                    info.Add(entity);
                }
            }

            info.Add(getModulesInfo(transits, language));

            foreach (var transit in transits) {
                if (transit.Template.SectionTemplate.BlockTemplate == null)
                    continue;

                BlockTemplate template = transit.Template.SectionTemplate.BlockTemplate;
                // The material suffix is dropped when the material's default products include
                // Block, so those blocks merge into one row for each template.
                string mat = transit.BlocksMaterial != null && (transit.BlocksMaterial.DefaultProducts & (int)ProductType.Block) == 0
                    ? String.Format(" {0}", transit.BlocksMaterial.GetString(language))
                    : String.Empty;
                var entity = new SpecEntity
                {
                    Title = String.Format("{0}{1}", template.GetString(language), mat),
                    Weight = template.Weight
                };
                // Blocks count as sections times the coefficient. For example, 3 sections with
                // AssemblyCoeff 2 gives 6.
                info.Add(entity, transit.Sections.Count * transit.AssemblyCoeff);
            }

            foreach (var transit in transits) {
                // Pedestal frames never get anchor plate rows.
                if (transit.Template.Type == FrameTemplate.TypeFrame.Pedestal)
                    continue;

                var numAnchors = new AnchorPlatesCalc(transit).Calculate();
                if (numAnchors > 0) {
                    var entity = new SpecEntity
                    {
                        Title = transit.GetAnchorName(true, language),
                        Weight = transit.Template.WeightAnchor
                    };
                    info.Add(entity, numAnchors * transit.AssemblyCoeff);
                }
            }

            foreach (var transit in transits) {
                if (transit.Assembly != null && transit.Assembly.FirstSide.IsStripRequried) {
                    var entity = new SpecEntity {
                        IsStrip = true,
                        Title = Prop.ResourceManager.GetString(language.GetLocalizedResId("SEALING_TAPE")),
                        Weight = Transit.SEALING_STRIP_WEIGHT
                    };
                    // The count is RequiedStripLength10Sm times the coefficient. convertInfo later
                    // divides it by 10 and shows it in the M unit.
                    info.Add(entity, transit.RequiedStripLength10Sm*transit.AssemblyCoeff);
                }
            }
            
            foreach (var transit in transits) {
                // A round frame takes one unit of grease, and any other frame takes one unit per
                // section.
                var grease = transit.Template.IsRound ? 1 : transit.Sections.Count;

                var entity = new SpecEntity
                {
                    Title = Prop.ResourceManager.GetString(language.GetLocalizedResId("SEALING_GREASE")),
                    Weight = Transit.SEALING_GREASE_WEIGHT
                };
                info.Add(entity, grease*transit.AssemblyCoeff);
            }

            return info;
        }

        private static Counter<SpecEntity> getModulesInfo(IList<Transit> frames, Language language) {
            var modules = new List<Module>();
            foreach (var frame in frames) {
                modules.AddRange(frame.GetModulesForSpec(language));
                // Duplicated assemblies contribute their modules a second time.
                if (frame.Assembly != null && frame.Assembly.IsDuplication == true) {
                    modules.AddRange(frame.GetModulesForSpec(language));
                }
            }

            // Non-cap modules come first, because false sorts before true. Within each group,
            // wider SizeX comes first. This fixes the order in which modules are added.
            var modulesSorted = modules.OrderBy(m => m.IsCap).ThenByDescending(m => m.SizeX);

            var info = new Counter<SpecEntity>();
            foreach (var m in modulesSorted) {
                var name = m.SpecFullName;
                
                var entity = new SpecEntity {
                    Weight = m.WeightForSpec,
                    Title = name
                };
                
                info.Add(entity);
            }
            
            return info;
        }

        private static IList<string> convertInfo(Counter<SpecEntity> info, out decimal totalWeight, Language language) {
            var res = new List<string>();
            totalWeight = 0.0m;
            foreach (var entity in info.Items) {
                // Rows whose title is null are skipped. Title defaults to String.Empty, so only an
                // explicitly assigned null is dropped.
                if (entity.Object.Title != null) {
                    // Strip counts are divided by 10 and rounded to one decimal, so 47 becomes
                    // 4.7. Every other count is used as it is.
                    var count = entity.Object.IsStrip ? Math.Round(entity.Count / 10d, 1) : entity.Count;
                    // The line weight is the unit weight times the displayed count, so strips use
                    // the converted length.
                    var weight = (double) entity.Object.Weight*count;
                    totalWeight += (decimal) weight;
                    // A zero unit weight omits the weight text, for example when no frame
                    // configuration was found. Such a row adds nothing to the total.
                    var weightStr = entity.Object.Weight > 0.0m
                        ? String.Format(Prop.ResourceManager.GetString(language.GetLocalizedResId("WEIGHT_FORMAT")), 
                                        weight.ToStrPrecise())
                        : String.Empty;

                    // entity.Object prints its Title through the ToString override.
                    string entry = String.Format("{0}: {1} {2}{3}", entity.Object, count.ToStr(),
                    entity.Object.IsStrip 
                        ? Prop.ResourceManager.GetString(language.GetLocalizedResId("M"))
                        : Prop.ResourceManager.GetString(language.GetLocalizedResId("PCS")),
                    weightStr);
                    res.Add(entry);
                }
            }
            return res;
        }

        private class SpecEntity {
            /// <summary>
            /// The empty default keeps an unassigned title from being treated as null.
            /// </summary>
            public string Title { get; set; }  = String.Empty;
            public decimal Weight { get; set; }
            public bool IsStrip { get; set; }

            public override string ToString() {
                return Title;
            }

            public override bool Equals(object obj) {
                var entity = obj as SpecEntity;
                if (entity == null)
                    return false;
                // Any SpecEntity with a null title equals nothing, not even itself.
                if (entity.Title == null)
                    return false;
                return entity.Title.Equals(Title);
            }

            public override int GetHashCode() {
                return Title != null ? Title.GetHashCode() : 0;
            }

            public void SetWeight(Transit transit, bool isRVO) {
                var configKeyValues = new Dictionary<string, object> {
                    {"transit", transit},
                    {"material", isRVO ? transit.RVOMaterial : transit.FrameMaterial},
                };
                
                // The serializer looks up a frame configuration keyed by the transit and the
                // chosen material, and the first result is used.
                FrameConfig config = new DBFrameConfigSerializer(App.DbEngine, configKeyValues).GetEntity(0) as FrameConfig;

                // With no configuration found, Weight stays 0.
                if (config != null) {
                    Weight = (isRVO) ? config.WeightRVO : config.Weight;
                }
            }
        }
    }
}
