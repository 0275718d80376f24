/*
 * Builds, in code, a control template for a base view that wraps its content in a border and lays
 * a loading-animation presenter over it. The constructor creates a Border bound to the control's
 * own border, background and padding properties, with a Grid inside holding the normal
 * ContentPresenter and a second presenter whose content and visibility come from AnimationConfig.
 * AnimationConfig is created on first read and raises PropertyChanged when it is replaced, so the
 * template's bindings follow the new object. CancelAnimation hides the animation and then raises
 * AnimationCancelled.
 */
using ZALVIRIO.SCADA.UICommon.Converter;
using ZALVIRIO.SCADA.UICommon.View;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ZALVIRIO.SCADA.UICommon.Controls
{
    public class BaseMELLARIAUserControl : BaseView ,INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for AnimationConfig; it stays null until the getter first reads it or the
        /// setter assigns it.
        /// </summary>
        LoadAnimationConfig _AnimationConfig;
        /// <summary>
        /// Constructor
        /// </summary>
        public BaseMELLARIAUserControl()
        {
            ////Create Style
            ControlTemplate contTemplate = new ControlTemplate();
            // TargetType must match this class, or WPF rejects the template when it is assigned to
            // Template.
            contTemplate.TargetType = typeof(BaseMELLARIAUserControl);
            ////Border
            FrameworkElementFactory borderTemplate = new FrameworkElementFactory(typeof(Border), "border");
            Binding borderBrush = new Binding("BorderBrush");
            // TemplatedParent makes each binding read the property from the control that uses the
            // template, so setting BorderBrush and the other properties on the control flows into
            // the Border.
            borderBrush.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
            borderTemplate.SetBinding(Border.BorderBrushProperty, borderBrush);

            Binding borderThickness = new Binding("BorderThickness");
            borderThickness.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
            borderTemplate.SetBinding(Border.BorderThicknessProperty, borderThickness);

            Binding BackgroundBind = new Binding("Background");
            BackgroundBind.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
            borderTemplate.SetBinding(Border.BackgroundProperty, BackgroundBind);

            Binding PaddingBind = new Binding("Padding");
            PaddingBind.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
            borderTemplate.SetBinding(Border.PaddingProperty, PaddingBind);

            ////Grid
            FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid), "grid");

            FrameworkElementFactory contentFramework = new FrameworkElementFactory(typeof(ContentPresenter), "content");
            // The grid declares no row definitions, so WPF puts both presenters in its single
            // cell; the loading presenter, appended later, is drawn on top of the content.
            contentFramework.SetValue(Grid.RowProperty, 1);
            Binding contentTemplate = new Binding("ContentTemplate");
            contentTemplate.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
            contentFramework.SetBinding(ContentPresenter.ContentTemplateProperty, contentTemplate);
            Binding contentFrameworktxt = new Binding("Content");
            contentFrameworktxt.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
            contentFramework.SetBinding(ContentPresenter.ContentProperty, contentFrameworktxt);
            Binding contentTemplateStringFormat = new Binding("ContentStringFormat");
            contentTemplateStringFormat.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
            contentFramework.SetBinding(ContentPresenter.ContentStringFormatProperty, contentTemplateStringFormat);
            Binding HorizontalContentAlignment = new Binding("HorizontalContentAlignment");
            HorizontalContentAlignment.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
            // The control's content alignment values become the presenter's own alignment, which
            // is how a ContentControl-style template places its content.
            contentFramework.SetBinding(ContentPresenter.HorizontalAlignmentProperty, HorizontalContentAlignment);
            Binding _snapsToDevicePixels = new Binding("SnapsToDevicePixels");
            _snapsToDevicePixels.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
            contentFramework.SetBinding(ContentPresenter.SnapsToDevicePixelsProperty, _snapsToDevicePixels);
            Binding VerticalContentAlignment = new Binding("VerticalContentAlignment");
            VerticalContentAlignment.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
            contentFramework.SetBinding(ContentPresenter.VerticalAlignmentProperty, VerticalContentAlignment);
            grid.AppendChild(contentFramework);

            ////LoadAnimation
            FrameworkElementFactory contentLoadFramework = new FrameworkElementFactory(typeof(ContentPresenter), "loadingContent");
            contentLoadFramework.SetValue(Grid.RowProperty, 0);
            // The path runs through AnimationConfig, so the binding updates when that property
            // raises PropertyChanged and reads Content from whatever object it then holds.
            contentLoadFramework.SetValue(ContentPresenter.ContentProperty, new Binding("AnimationConfig.Content") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            BoolToVisibilityConverter boolConverter = new BoolToVisibilityConverter();
            // IsShown is turned into Visibility by the converter, so the overlay appears or
            // disappears as that value changes.
            contentLoadFramework.SetValue(ContentPresenter.VisibilityProperty, new Binding("AnimationConfig.IsShown") { Converter = boolConverter, RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            grid.AppendChild(contentLoadFramework);

            borderTemplate.AppendChild(grid);

            contTemplate.VisualTree = borderTemplate;
            // Assigning the template here means every instance, including subclasses, gets this
            // visual tree unless a later Template value replaces it.
            this.Template = contTemplate;
        }

        public LoadAnimationConfig AnimationConfig
        {
            get
            {
                // The first read creates a config tied to this control and keeps it; this creation
                // does not raise PropertyChanged.
                return _AnimationConfig ?? (_AnimationConfig = new LoadAnimationConfig(this));
            }
            set
            {
                // Reference comparison: assigning the object already held raises no notification.
                if (value != _AnimationConfig)
                {
                    _AnimationConfig = value;
                    OnPropertyChanged("AnimationConfig");
                }
            }
        }

        /// <summary>
        /// Used to inform the property has been changed
        /// </summary>
        /// <param name="PropertyName">Name of Property</param>
        public void OnPropertyChanged(String PropertyName)
        {
            // The null check keeps a call with no subscribers from throwing.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler AnimationCancelled;
        internal void CancelAnimation()
        {
            // The animation is hidden before listeners are told, so handlers of AnimationCancelled
            // already see it hidden.
            AnimationConfig.Hide();
            if (AnimationCancelled != null)
                AnimationCancelled(this, new EventArgs());
        }
    }
}
