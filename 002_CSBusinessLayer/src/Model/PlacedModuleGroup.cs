/*
 * Pairs a placed module with its section key and defines when two pairs count as one group. They
 * must share section and template, and either both have no cable or their cables have the same
 * index and diameter.
 */
using System;
using System.Collections.Generic;

namespace CS.BusinessLayer.Model
{
    public class PlacedModuleGroup
    {
        public PlacedModuleGroup(Module m, SectionKey s)
        {
            Module = m;
            SectionKey = s;
        }
        public Module Module { get; set; }

        public SectionKey SectionKey { get; set; }
    }

    public class ModuleDetailsEqualityComparer : IEqualityComparer<PlacedModuleGroup>
    {
        public bool Equals(PlacedModuleGroup x, PlacedModuleGroup y)
        {
            var mx = x.Module;
            var my = y.Module;

            if (!x.SectionKey.Equals(y.SectionKey))
                return false;

            if (mx.Template != my.Template)
                return false;

            // Two modules without a cable match on section and template alone.
            if (mx.Cable == null && my.Cable == null)
                return true;

            if (mx.Cable == null && my.Cable != null || mx.Cable != null && my.Cable == null)
                return false;

            if (mx.Cable.CableIndex != my.Cable.CableIndex)
                return false;

            if (mx.Cable.Diameter != my.Cable.Diameter)
                return false;

            return true;
        }

        /// <summary>
        /// Keeps equal pairs on equal codes: the cable index is mixed in when it has text,
        /// otherwise the diameter. Equal pairs share both values, so they take the same branch.
        /// </summary>
        public int GetHashCode(PlacedModuleGroup group)
        {
            var mx = group.Module;
            var gHashCode = group.SectionKey.GetHashCode();
            gHashCode ^= mx.Template.GetHashCode();
            if (mx.Cable == null)
                return gHashCode;

            if (!string.IsNullOrWhiteSpace(mx.Cable.CableIndex))
            {
                gHashCode ^= mx.Cable.CableIndex.GetHashCode();
                return gHashCode;
            }

            gHashCode ^= mx.Cable.Diameter.GetHashCode();
            return gHashCode;
        }
    }
}
