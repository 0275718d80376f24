/*
 * Code-behind for a button that shows a caption and either an SVG or another image. The
 * constructor makes the control its own DataContext so the XAML can bind to Text and ImagePath,
 * which raise PropertyChanged when set. The ImagePath setter decides which of svgViewbox and
 * imageBox is visible from whether the file exists and what its extension is.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.Annotations;

namespace ZALVIRIO.SCADA.UICommon.Controls.Buttons
{
    /// <summary>
    /// Interaction logic for ModuleButton.xaml
    /// </summary>
    public partial class ModuleButton : INotifyPropertyChanged
    {
        private string _imagePath;

        private string _text;
        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName]  string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ModuleButton()
        {
            InitializeComponent();
            this.DataContext = this;
        }



        public string ImagePath
        {
            get => _imagePath;
            set
            {
                // A null value leaves the stored path and both visibilities unchanged, but the
                // notification below is still raised.
                if (value != null)
                {
                    // Relative paths resolve against the process's current directory; for example
                    // "icons\a.SVG" becomes an absolute path under it.
                    _imagePath = Path.GetFullPath(value);
                    if (!File.Exists(_imagePath))
                    {
                        svgViewbox.Visibility = System.Windows.Visibility.Visible;
                        imageBox.Visibility = System.Windows.Visibility.Hidden;
                        // Returning here skips the change notification, so a missing file leaves
                        // svgViewbox shown with its previous Source.
                        return;
                    }
                    // ToLower makes ".SVG" match as well; any other extension shows imageBox,
                    // whose source this setter does not assign.
                    if (Path.GetExtension(_imagePath).ToLower() == ".svg")
                    {
                        svgViewbox.Visibility = System.Windows.Visibility.Visible;
                        imageBox.Visibility = System.Windows.Visibility.Hidden;
                        this.svgViewbox.Source = new Uri(_imagePath);
                    }
                    else
                    {
                        svgViewbox.Visibility = System.Windows.Visibility.Hidden;
                        imageBox.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                this.OnPropertyChanged(nameof(ImagePath));
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                this.OnPropertyChanged(nameof(Text));
            }
        }
    }
}
