using System;
using System.Windows;
using System.Windows.Controls;


namespace BrideVik.Styles
{
   /// <summary>
   /// References the styles defined in the style files of this assembly.
   /// </summary>
   public static class SharedStyles
   {
      public static Style MainNavigationListBoxItemStyle
      {
         get
         {
            // The file name and key must match the XAML file and its x:Key. A missing key yields
            // null; a resource of another type makes the cast throw InvalidCastException.
            return (Style)GetResource("ListBoxStyles.xaml", "ListBoxNavigatorItemStyle");
         }
      }

      public static Style MainNavigationListBoxStyle
      {
         get
         {
            return (Style)GetResource("ListBoxStyles.xaml", "ListBoxNavigatorStyle");
         }
      }

      public static Style CustomWindowStyle
      {
         get
         {
            return (Style)GetResource("WindowStyle.xaml", "CustomWindowStyle");
         }
      }

      public static Style GroupBoxStyle
      {
         get
         {
            return (Style)GetResource("ExtendedStyles.xaml", "GroupBoxStyle");
         }
      }

      /// <summary>
      /// These two styles and the template below come from one file, so renaming it breaks all of
      /// them together.
      /// </summary>
      public static Style DataGridCellStyle { get { return (Style)GetResource("ExtendedStyles.xaml", "Body_Content_DataGrid_Centering"); } }
      public static Style ReadOnlyDataGridCellStyle { get { return (Style)GetResource("ExtendedStyles.xaml", "ReadOnlyDataGridCell"); } }


      /// <summary>
      /// Gets the style for the NewItemPlaceHolder item of a datagrid
      /// </summary>
      public static ControlTemplate NewItemPlaceHolderTemplate
      {
         get
         {
            return (ControlTemplate)GetResource("ExtendedStyles.xaml", "NewItemPlaceHolder_ControlTemplate");
         }
      }

      /// <summary>
      /// Gets the resources dictionary for the given style file name.
      /// </summary>
      /// <param name="fileName">file name</param>
      public static ResourceDictionary GetResourceDictionary(string fileName)
      {
         return (ResourceDictionary)Application.LoadComponent(new Uri("/BrideVik.Shared.Controls;component/Styles/" + fileName, UriKind.RelativeOrAbsolute));
      }

      /// <summary>
      /// Gets a resource item by file name and resource name
      /// </summary>
      /// <param name="fileName">The name of the style file</param>
      /// <param name="resource">The name of the resource</param>
      private static object GetResource(string fileName, object resource)
      {
         return GetResourceDictionary(fileName)[resource];
      }
   }
}
