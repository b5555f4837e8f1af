/*
 * Holds a container, the pages its elements were split onto, and those elements, for putting them
 * back.
 */
using CableSystem.Entity;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CableSystem.Reporting
{
    public class ExportElement
    {
        public StackPanel reportContainer;
        public List<ReportPage> reportPages;
        public List<FrameworkElement> reportElements;
    }
}
