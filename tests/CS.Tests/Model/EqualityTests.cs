/*
 * Pins down the equality and hashing of cables, cable groups and assemblies, and the
 * exact-template lookup, by putting equal objects into a HashSet or searching the catalogue.
 */
using System.Collections.Generic;
using System.Linq;
using CS.BusinessLayer.Model;
using CS.BusinessLayer.ParamTables;
using Xunit;

namespace CS.Tests.Model
{
    /// <summary>
    /// The equality rules that groups, hashed collections and template look-ups rest on.
    /// </summary>
    public class EqualityTests
    {
        [Fact]
        public void CablesAndGroupsThatAreEqual_HashAlike()
        {
            var a = new Cable { CableIndex = "K-1", Diameter = 10 };
            // This cable differs only in diameter yet compares equal, so equality here depends on
            // CableIndex and not on Diameter.
            var b = new Cable { CableIndex = "K-1", Diameter = 12 };
            Assert.Equal(a, b);
            // The set keeps one entry, so equal cables must also produce the same hash code.
            Assert.Single(new HashSet<Cable> { a, b });

            var project = TestCatalogue.NewProject();
            var transit = TestCatalogue.AddTransit(project, 0, 1, 1);
            var group = TestCatalogue.AddCables(transit, 20, 2);
            // This is the same group found a second time through CableGroups.
            var same = transit.CableGroups.Single();
            Assert.Equal(group, same);
            Assert.Single(new HashSet<CableGroup> { group, same });

            // A group emptied by its count compares as unequal and has no index instead of throwing.
            group.Count = 0;
            Assert.NotEqual(group, same);
            Assert.Empty(group.Index);
        }

        [Fact]
        public void AssembliesWithAMissingSide_CompareAndHashWithoutThrowing()
        {
            var weld = new AssemblyMethod { PK = "WELD" };
            // FirstSide is null, so both Equals and GetHashCode must handle a missing side.
            var half = new Assembly { Id = 1, FirstSide = null, SecondSide = weld };
            var whole = new Assembly { Id = 1, FirstSide = new AssemblyMethod { PK = "WELD" }, SecondSide = weld };

            // Equality is checked in both directions, because only one of the two objects has the
            // null side.
            Assert.False(half.Equals(whole));
            Assert.False(whole.Equals(half));
            // These are two separate instances with the same Id, a null FirstSide and the same
            // SecondSide, and the set keeps only one.
            Assert.Single(new HashSet<Assembly> { half, new Assembly { Id = 1, SecondSide = weld } });
        }

        [Fact]
        public void ExactModuleTemplate_IsFoundForAnEqualCopy()
        {
            var templates = TestCatalogue.Create();
            var wide = new ModuleTemplate { PK = "40x40W", SizeX = 40, SizeY = 40, OperatingRange = new CS.BusinessLayer.Range(0, 40), AvailableTypes = 3 };
            templates.ModuleTemplates.Add(wide);
            // The copy has no PK and no AvailableTypes; only its sizes and operating range match
            // the added template.
            var copy = new ModuleTemplate { SizeX = 40, SizeY = 40, OperatingRange = new CS.BusinessLayer.Range(0, 40) };

            // Assert.Same requires the catalogue instance itself, not an equal object.
            Assert.Same(wide, templates.GetExactModuleTemplate(copy, TypeModule.Cap));
        }
    }
}
