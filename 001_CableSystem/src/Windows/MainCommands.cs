/*
 * Declares the main window's routed commands, each made by create from a menu text, a command name
 * and optional key gestures. Only NewProject, OpenProject and SaveProject have shortcuts: Ctrl+N,
 * Ctrl+O and Ctrl+S. All the others have an empty gesture collection, so they run only from the
 * menu or a bound control.
 */
using System.Windows.Input;

namespace CableSystem.Windows
{
    /// <summary>
    /// Routed commands of the main window's menu; MainWindow.xaml binds each to its handler.
    /// </summary>
    public static class MainCommands
    {
        /// <summary>
        /// The first argument is the text shown in the menu, and the second is the command's Name.
        /// </summary>
        public static readonly RoutedUICommand NewProject = create("Новый проект", "NewProject", new KeyGesture(Key.N, ModifierKeys.Control));
        public static readonly RoutedUICommand OpenProject = create("Открыть проект...", "OpenProject", new KeyGesture(Key.O, ModifierKeys.Control));
        public static readonly RoutedUICommand SaveProject = create("Сохранить проект", "SaveProject", new KeyGesture(Key.S, ModifierKeys.Control));
        /// <summary>
        /// No gesture is passed here, so the params array is empty and the command has no shortcut.
        /// </summary>
        public static readonly RoutedUICommand SaveAsProject = create("Сохранить проект как...", "SaveAsProject");
        public static readonly RoutedUICommand DeleteProject = create("Удалить проект...", "DeleteProject");
        public static readonly RoutedUICommand SettingsProject = create("Свойства проекта...", "SettingsProject");
        public static readonly RoutedUICommand ProjectExport = create("Экспорт проекта в XML...", "ProjectExport");
        public static readonly RoutedUICommand ProjectImport = create("Импорт проекта из XML...", "ProjectImport");
        public static readonly RoutedUICommand CablesJournalImport = create("Импорт кабельного журнала...", "CablesJournalImport");
        public static readonly RoutedUICommand CablesJournalExport = create("Экспорт кабельного журнала...", "CablesJournalExport");
        public static readonly RoutedUICommand SpecPreview = create("Спецификация", "SpecPreview");
        public static readonly RoutedUICommand CloseApp = create("Выход", "CloseApp");
        public static readonly RoutedUICommand ProjectCables = create("Кабели проекта...", "ProjectCables");
        public static readonly RoutedUICommand OpenMarks = create("Марки кабелей...", "OpenMarks");
        public static readonly RoutedUICommand CreateTransit = create("Новая проходка...", "CreateTransit");
        public static readonly RoutedUICommand ParamsFrame = create("Рама...", "ParamsFrame");
        public static readonly RoutedUICommand ParamsAssembly = create("Параметры сборки...", "ParamsAssembly");
        public static readonly RoutedUICommand TransitCables = create("Кабели проходки...", "TransitCables");
        public static readonly RoutedUICommand TransitAutoFill = create("Автозаполнение...", "TransitAutoFill");
        public static readonly RoutedUICommand TransitClearFilling = create("Очистить заполнение", "TransitClearFilling");
        public static readonly RoutedUICommand CopyTransit = create("Копировать проходку", "CopyTransit");
        public static readonly RoutedUICommand InsertTransit = create("Вставить проходку", "InsertTransit");
        public static readonly RoutedUICommand RemoveTransit = create("Удалить проходку", "RemoveTransit");
        public static readonly RoutedUICommand ToCapModule = create("В заглушку", "ToCapModule");
        public static readonly RoutedUICommand ToSealingModule = create("В уплотнительный модуль", "ToSealingModule");
        public static readonly RoutedUICommand About = create("О программе...", "About");

        /// <summary>
        /// Registers MainCommands as the owner type of every command, and wraps the gestures,
        /// possibly none, in a new InputGestureCollection.
        /// </summary>
        static RoutedUICommand create(string text, string name, params InputGesture[] gestures)
        {
            return new RoutedUICommand(text, name, typeof(MainCommands), new InputGestureCollection(gestures));
        }
    }
}
