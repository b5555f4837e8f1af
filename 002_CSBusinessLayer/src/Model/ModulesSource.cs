/*
 * Collects the modules of one group, or just a template for making stubs, and hands out the next
 * batch to place. The template, cable and group key come from the first module unless a template
 * was set. A set template switches the source to making new modules. GetUnPlacedModules takes
 * modules until their widths reach one module width in single filling, or the frame's section
 * width otherwise.
 */
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.ParamTables;
using CS.BusinessLayer.Properties;
using System;
using System.Collections.Generic;

namespace CS.BusinessLayer.Model
{
    public class ModulesSource
    {
        Language _language;

        ModuleTemplate _template;

        public IList<Module> Modules = new List<Module>();

        public ModulesSource(Language language)
        {
            _language = language;
        }

        public void Add(Module module)
        {
            Modules.Add(module);
        }

        public void Add(Module module, SectionKey sectionKey)
        {
            Modules.Add(module);
            // Each call overwrites the section key with the latest one.
            SectionKey = sectionKey;
        }

        public SectionKey SectionKey { get; set; }

        /// <summary>
        /// A set template wins; otherwise the first module's template is used, or null when there
        /// are none.
        /// </summary>
        public ModuleTemplate Template
        {
            get
            {
                if (_template == null)
                {
                    if (Modules.Count > 0)
                    {
                        return Modules[0].Template;
                    }
                    else
                    {
                        return null;
                    }
                }

                return _template;
            }
            set
            {
                _template = value;
            }
        }

        public Cable Cable => Modules.Count > 0 ? Modules[0].Cable : null;

        public ModuleGroupKey Key
        {
            get
            {
                // ModuleType only counts when the list is empty.
                return new ModuleGroupKey(Template, Modules.Count > 0 ? Modules[0].Type : ModuleType);
            }
        }

        public bool IsAddingStubs => _template != null;

        public TypeModule ModuleType { private get; set; }

        public IList<Module> GetUnPlacedModules(FillingType fillingType, TypeModule typeModule, Transit transit)
        {
            // Null when there is neither a template nor a module, checked before Template would be
            // read.
            if (_template == null && Modules.Count == 0)
                return null;

            var width = fillingType == FillingType.Single ? Template.SizeX : transit.Template.SectionTemplate.Width;

            if (_template != null)
                return fillUsingTemplate(width, typeModule);
            else
                return fillUsingModules(width);
        }

        /// <summary>
        /// Takes unplaced modules in list order until their summed width reaches the width. The
        /// module that crosses it is included: a width of 60 with modules 40 and 40 takes both.
        /// </summary>
        IList<Module> fillUsingModules(decimal width)
        {
            List<Module> list = new List<Module>();
            double sumWidth = 0;
            foreach (var module in Modules)
            {
                if (!module.IsPlaced)
                {
                    list.Add(module);
                    sumWidth += module.SizeX;
                    if (((double)width).IsLessOrEqual(sumWidth))
                        break;
                }
            }


            return list;
        }

        /// <summary>
        /// Makes new modules of the template until their summed width reaches the width, so the
        /// last one may overrun: width 60 and a 40 wide template give two modules, 80 in all.
        /// </summary>
        IList<Module> fillUsingTemplate(decimal width, TypeModule typeModule)
        {
            var list = new List<Module>();

            decimal sumWidth = 0.0M;

            while (sumWidth < width)
            {
                var m = new Module(_template) { Type = typeModule };
                list.Add(m);
                sumWidth += (decimal)m.SizeX;
            }
            return list;
        }

        public override string ToString()
        {
            if (_template != null)
                return Name;

            // Without a set template, the text combines the localised name and the module count
            // through a localised format.
            return String.Format(Specification.ResourceManager.GetString(_language.GetLocalizedResId("MODULES_NO_FORMAT")), Template.GetString(_language, StringType.AppUIName, (int)Key.Type), Modules.Count);
        }

        public string Name => Template.GetString(_language, StringType.AppUIName, (int)Key.Type);

        public string ShortSpecName => Template.GetString(_language, StringType.ShortSpecName, (int)Key.Type);

        public string SpecName => Template.GetString(_language, StringType.SpecName, (int)Key.Type);
    }
}
