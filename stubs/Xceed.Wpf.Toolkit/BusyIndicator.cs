// Stand-in for Xceed.Wpf.Toolkit.BusyIndicator (Xceed WPF toolkit), which no package registry
// serves here; Symeza.Sync/IO/RootFolderNormalControl.xaml uses it. While IsBusy it shows BusyContent
// (through BusyContentTemplate) over its content.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false));

        public static readonly DependencyProperty BusyContentProperty =
            DependencyProperty.Register(nameof(BusyContent), typeof(object), typeof(BusyIndicator), new PropertyMetadata(null));

        public static readonly DependencyProperty BusyContentTemplateProperty =
            DependencyProperty.Register(nameof(BusyContentTemplate), typeof(DataTemplate), typeof(BusyIndicator), new PropertyMetadata(null));

        public BusyIndicator()
        {
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            var busy = new FrameworkElementFactory(typeof(ContentControl));
            busy.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            busy.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            busy.SetBinding(ContentProperty, new Binding(nameof(BusyContent)) { RelativeSource = RelativeSource.TemplatedParent });
            busy.SetBinding(ContentTemplateProperty, new Binding(nameof(BusyContentTemplate)) { RelativeSource = RelativeSource.TemplatedParent });
            busy.SetBinding(VisibilityProperty, new Binding(nameof(IsBusy)) { RelativeSource = RelativeSource.TemplatedParent, Converter = new BooleanToVisibilityConverter() });
            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(content);
            grid.AppendChild(busy);
            // The template shows BusyContent at once whenever IsBusy is true, layered over the
            // content in a plain grid; the toolkit's BusyIndicator instead waits DisplayAfter (a
            // short delay by default) before showing it, and draws an overlay and a progress bar
            // with it.
            Template = new ControlTemplate(typeof(BusyIndicator)) { VisualTree = grid };
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public object BusyContent
        {
            get { return GetValue(BusyContentProperty); }
            set { SetValue(BusyContentProperty, value); }
        }

        public DataTemplate BusyContentTemplate
        {
            get { return (DataTemplate)GetValue(BusyContentTemplateProperty); }
            set { SetValue(BusyContentTemplateProperty, value); }
        }
    }
}
