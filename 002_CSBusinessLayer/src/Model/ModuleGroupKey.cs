/*
 * Identifies a group of modules by template and module type, for hashing and for sorting.
 */
using CS.BusinessLayer.ParamTables;
using System;
using System.Collections.Generic;

namespace CS.BusinessLayer.Model
{
    public class ModuleGroupKey
    {
        public ModuleGroupKey(ModuleTemplate template, TypeModule type)
        {
            Template = template;
            Type = type;
        }
        public ModuleTemplate Template { get; set; }
        public TypeModule Type { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as ModuleGroupKey;
            if (other == null)
                return false;

            // Template is compared with ==, so keys match only when == holds for their templates
            // and the types are equal.
            return (Template == other.Template) &&
                (Type == other.Type);
        }

        public override int GetHashCode()
        {
            return Template.GetHashCode() +
                Type.GetHashCode();
        }
    }

    public class ModuleGroupKeyComparer : IComparer<ModuleGroupKey>
    {
        /// <summary>
        /// Sorts by template height, then width, then the lower and upper operating range limits,
        /// and last by module type value, all ascending; a 20 high template comes before any 40
        /// high one, whatever its width.
        /// </summary>
        public int Compare(ModuleGroupKey x, ModuleGroupKey y)
        {
            if (x.Template.SizeY != y.Template.SizeY)
                return x.Template.SizeY - y.Template.SizeY;

            if (x.Template.SizeX != y.Template.SizeX)
                return x.Template.SizeX - y.Template.SizeX;

            if (x.Template.OperatingRange.Lower != y.Template.OperatingRange.Lower)
                return x.Template.OperatingRange.Lower - y.Template.OperatingRange.Lower;

            if (x.Template.OperatingRange.Upper != y.Template.OperatingRange.Upper)
                return x.Template.OperatingRange.Upper - y.Template.OperatingRange.Upper;

            return (int)x.Type - (int)y.Type;
        }
    }
}
