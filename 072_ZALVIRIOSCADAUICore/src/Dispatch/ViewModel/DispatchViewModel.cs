/*
 * Editable copy of a DispatcherSetting. The constructor loads the stored values unless the pattern
 * is OnDemand, the properties validate input as it is typed, and Save writes everything back into
 * the same DispatcherSetting instance. Interval and RelativeTime constrain each other, and a
 * rejected RelativeTime is reported through RelativeTimeVerification rather than by an exception.
 */
using System;
using System.Globalization;
using System.Windows;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.UICore.Dispatch.ViewModel
{
    public class DispatchViewModel : UIModel
    {
        private readonly DispatcherSetting _setting;
        private int _interval = 1000;
        private string _deadBand;
        private bool _useAbsTime;
        private DateTime _relativeTime = DateTime.MinValue;
        private bool _isStateRecord;
        private Visibility _noStateVisibity;
        private bool _stateVisibity;

        public DispatcherPattern DispatcherPattern { get; set; }

        public event EventHandler RelativeTimeVerification;

        public bool IsInitSetting { get; set; }

        public DispatchViewModel(DispatcherSetting dispatch)
        {
            _setting = dispatch;
            // _stateVisibity is still false here, so NoStateVisibity always starts Collapsed.
            if (!StateVisibity)
            {
                NoStateVisibity=Visibility.Collapsed;
            }
            if (dispatch.DispatcherPattern != DispatcherPattern.OnDemand)
            {
                DispatcherPattern = dispatch.DispatcherPattern;
                // Interval is loaded while _useAbsTime is still false, so it skips the
                // RelativeTime check; RelativeTime is then checked against the loaded Interval,
                // and its rejection event fires before any view has subscribed.
                Interval = dispatch.Interval;
                DeadBand = dispatch.DeadZone.ToString(CultureInfo.InvariantCulture);
                UseAbsTime = dispatch.IsUseAbsTime;
                RelativeTime = dispatch.AbsTime;
                IsStateRecord = dispatch.IsStateRecord;
                IsInitSetting = true;
            }
        }

        public int Interval
        {
            get { return _interval; }
            set
            {
                // Values under 100 or equal to the current one are ignored silently. With
                // UseAbsTime on, the value must exceed RelativeTime's time of day: with
                // RelativeTime 00:00:02, 1500 is dropped but the notification still goes out, so a
                // binding shows the old value again.
                if (value != _interval&&(value >= 100))
                {
                    if (_useAbsTime)
                    {
                        if (value > RelativeTime.TimeOfDay.TotalMilliseconds)
                        {
                            _interval = value;
                        }
                    }
                    else
                    {
                        _interval = value;
                    }
                    OnPropertyChanged("Interval");
                }
            }
        }

        public string DeadBand
        {
            get { return _deadBand; }
            set
            {
                if (_deadBand != value)
                {
                    double p;
                    // Tries invariant culture first, then the current culture, and stores the
                    // number in invariant form, e.g. "0,5" under a comma-decimal culture becomes
                    // "0.5"; null or unparsable text becomes an empty string.
                    _deadBand = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out p) || double.TryParse(value, out p) ? p.ToString(CultureInfo.InvariantCulture) : string.Empty;
                    OnPropertyChanged("DeadBand");
                }
            }
        }

        public event EventHandler UseAbsTimeChange;

        public bool UseAbsTime
        {
            get { return _useAbsTime; }
            set
            {
                // No equality check: every assignment raises UseAbsTimeChange with the bool as
                // sender, which the view relies on to resync its controls.
                _useAbsTime = value;
                if (UseAbsTimeChange != null)
                {
                    UseAbsTimeChange(value, new EventArgs());
                }
                OnPropertyChanged("UseAbsTime");
            }
        }

        public bool IsStateRecord
        {
            get { return _isStateRecord; }
            set
            {
                if (_isStateRecord != value)
                {
                    _isStateRecord = value;
                    OnPropertyChanged("IsStateRecord");
                }
            }
        }

        public Visibility NoStateVisibity
        {
            get { return _noStateVisibity; }
            set
            {
                if (_noStateVisibity != value)
                {
                    _noStateVisibity = value;
                    OnPropertyChanged("NoStateVisibity");
                }
            }
        }
        public bool StateVisibity
        {
            get { return _stateVisibity; }
            set
            {
                _stateVisibity = value;
                if (_stateVisibity)
                {
                    NoStateVisibity = Visibility.Visible;
                }
                else
                {
                    NoStateVisibity=Visibility.Collapsed;
                }
            }
        }

        public DateTime RelativeTime
        {
            get { return _relativeTime; }
            set
            {
                // Only the time of day counts, and it must be strictly below Interval: with
                // Interval 1000, 00:00:01.5 is rejected, the event gets "1500" and the old value
                // stays.
                if (value.TimeOfDay.TotalMilliseconds < Interval)
                {
                    _relativeTime = value;
                }
                else
                {
                    var args=value.TimeOfDay.TotalMilliseconds.ToString(CultureInfo.InvariantCulture);
                    if (RelativeTimeVerification != null)
                    {
                        RelativeTimeVerification(args, new EventArgs());
                    }
                }
                OnPropertyChanged("RelativeTime");
            }
        }

        public void Save()
        {
            _setting.DispatcherPattern = DispatcherPattern;
            _setting.Interval = Interval;
            double deadZone;
            // DeadBand is already in invariant form; empty text saves as 0.0.
            _setting.DeadZone = double.TryParse(DeadBand, NumberStyles.Float, CultureInfo.InvariantCulture, out deadZone) ? deadZone : 0.0;
            _setting.IsUseAbsTime = UseAbsTime;
            _setting.IsStateRecord = IsStateRecord;
            // AbsTime is rebuilt as today's date plus RelativeTime's time of day: MinValue has
            // zero ticks, so 00:00:00.500 saves as today at 00:00:00.500.
            _setting.AbsTime = DateTime.MinValue;
            _setting.AbsTime = _setting.AbsTime.AddTicks(DateTime.Now.Date.Ticks);
            _setting.AbsTime = _setting.AbsTime.AddTicks(RelativeTime.TimeOfDay.Ticks);
        }
    }
}
