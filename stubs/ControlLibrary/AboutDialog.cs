// Stands in for the maker's ControlLibrary: the about box.
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;

namespace ControlLibrary
{
    public class AboutDialog : Window
    {
        private readonly VersionInfo _info;

        public AboutDialog(VersionInfo info)
        {
            _info = info;
        }

        /// <summary>
        /// Shows the icon, the title, the copyright, extra (when given) and the link, modal to owner.
        /// </summary>
        public void Show3(IntPtr owner, string extra)
        {
            Title = _info.Title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            new WindowInteropHelper(this).Owner = owner;

            var link = new Hyperlink(new Run(_info.VectorUrl)) { NavigateUri = new Uri(_info.VectorUrl) };
            link.RequestNavigate += (s, e) => Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });

            var ok = new Button { Content = "OK", IsDefault = true, IsCancel = true, Width = 80, HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (s, e) => Close();

            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new Image { Source = _info.IconImage, Width = 32, Height = 32, HorizontalAlignment = HorizontalAlignment.Left });
            panel.Children.Add(new TextBlock { Text = _info.Title, FontWeight = FontWeights.Bold });
            panel.Children.Add(new TextBlock { Text = _info.Copyright });
            if (!string.IsNullOrEmpty(extra)) panel.Children.Add(new TextBlock { Text = extra });
            panel.Children.Add(new TextBlock(link) { Margin = new Thickness(0, 8, 0, 8) });
            panel.Children.Add(ok);
            Content = panel;

            ShowDialog();
        }
    }
}
