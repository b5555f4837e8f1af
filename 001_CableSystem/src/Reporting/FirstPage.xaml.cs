/*
 * Builds the report's first page. SetData numbers the info lines in place and loads a localized
 * logo from a XAML file next to the executing assembly, if that file exists. It binds the contact
 * details, logo and localized titles through a private context object, then adds one label per
 * info line. A bold total-weight line follows only when the weight is nonzero.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.Model;
using CS.Engine;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows;

namespace CableSystem.Reporting
{
  /// <summary>
  /// Interaction logic for FirstPage.xaml
  /// </summary>
  public partial class FirstPage : UserControl
  {
    private Language _language;

    public FirstPage()
    {
      InitializeComponent();
    }

    public void SetData(Project project, IList<string> info, decimal totalWeight, Language language)
    {
      _language = language;
      // Mutates the caller's list in place, so "Cables" at index 0 becomes "1. Cables"; passing
      // the same list again would prefix the numbers a second time.
      for (int i = 0; i < info.Count; i++)
      {
        info[i] = string.Format("{0}. {1}", i + 1, info[i]);
      }

      UIElement cymenexLarge = null;
      var cymenexPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                 _language.GetLocalizedFileName("cymenex.xaml"));
      // When the localized logo file is absent, Logo stays null and the page is built without it.
      if (File.Exists(cymenexPath))
      {
        using (FileStream fs = File.OpenRead(cymenexPath))
        {
          cymenexLarge = (UIElement)XamlReader.Load(fs);
        }
      }

      DataContext = new FirstPageContext
      {
        ContactDetails = project.ContactDetails,
        Logo = cymenexLarge,
        SpecTitle = Properties.Specification.ResourceManager.GetString(_language.GetLocalizedResId("TITLE")),
        CustomerTitle = Properties.Specification.ResourceManager.GetString(_language.GetLocalizedResId("CUSTOMER_TITLE"))
      };

      foreach (string s in info)
      {
        reportContainer.Children.Add(new Label { FontSize = 14, Content = s });
      }

      // A total weight of exactly zero means no weight line is added.
      if (totalWeight == 0.0M)
      {
        return;
      }

      // The localized format string receives the weight as text produced by Utils.ToStrPrecise.
      var weight = new TextBlock
      {
        HorizontalAlignment = HorizontalAlignment.Left,
        FontWeight = System.Windows.FontWeight.FromOpenTypeWeight(600),
        FontSize = 14,
        Margin = new Thickness(0, 20, 0, 0),
        TextWrapping = TextWrapping.WrapWithOverflow,
        Text = string.Format(Properties.Specification.ResourceManager.GetString(_language.GetLocalizedResId("TOTAL_WEIGHT_FORMAT")), Utils.ToStrPrecise(totalWeight))
      };
      reportContainer.Children.Add(weight);
    }

    #region Helpers

    /// <summary>
    /// Binding source for the XAML; it raises no change notifications, so values set after it is
    /// assigned to DataContext would not reach the page.
    /// </summary>
    private class FirstPageContext
    {
      public UIElement Logo { get; set; }

      public ContactDetails ContactDetails { get; set; }

      public string SpecTitle { get; set; }

      public string CustomerTitle { get; set; }
    }

    #endregion
  }
}
