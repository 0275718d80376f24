/*
 * Code-behind for a button that shows a caption and an SVG image. Text and Uri store their value
 * and push it straight into textBlock and svgViewbox. Neither setter raises PropertyChanged, so
 * bindings to these properties see no updates.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using ZALVIRIO.SCADA.UICommon.Annotations;

namespace ZALVIRIO.SCADA.UICommon.Controls.Buttons
{
    /// <summary>
    /// Interaction logic for ImageButton.xaml
    /// </summary>
    public partial class ImageButton : INotifyPropertyChanged
    {
        private string _text;
        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ImageButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// InitializeComponent has to run first, because the Text and Uri setters write to the
        /// named elements it creates.
        /// </summary>
        public ImageButton(string txt, Uri uri)
        {
            InitializeComponent();
            Text = txt;
            Uri = uri;
        }

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                textBlock.Text = value;
            }
        }

        /// <summary>
        /// Stays null until Uri is set; the getter returns this field and never reads svgViewbox
        /// back.
        /// </summary>
        private Uri _uri = null;

        public Uri Uri
        {
            get => _uri;
            set
            {
                _uri = value;
                svgViewbox.Source = _uri;
            }

        }
    }
}
