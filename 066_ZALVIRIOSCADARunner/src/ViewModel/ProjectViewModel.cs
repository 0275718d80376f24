/*
 * Holds the running project's summary for display and rebuilds the IO view model when a project is
 * set. SetProject disposes the previous IOViewModel and reads device group names and devices from
 * the "IOLink" plug-in's DAQ manager. It renames their root segment to "设备集合" so they match the
 * device paths IOViewModel builds, and counts all IO tags. The running flag derives StartTime from
 * the project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.Runner.ViewModel
{
    public class ProjectViewModel : NotifyPropertyChanged,IDisposable
    {
        private IProject _project;

        private bool _isRunning;
        /// <summary>
        /// Starts true, so starting is allowed until something sets it to false.
        /// </summary>
        private bool _canStart = true;

        private DateTime _startTime;
        private string _elapsedTime;
        private string _projectName;
        private int _ioCnt;
        private IOViewModel _iOViewModel;


        public IOViewModel IOViewModel
        {
            get { return _iOViewModel; }
            set
            {
                _iOViewModel = value; 
                OnPropertyChanged("IOViewModel");
            }
        }

        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                _isRunning = value;
                if (_isRunning)
                {
                    // Needs a project set through SetProject, since the start time is read from
                    // it; clearing the flag resets StartTime to DateTime.MinValue.
                    StartTime = _project.StartTime;
                }
                else
                {
                    StartTime = DateTime.MinValue;
                }
                OnPropertyChanged("IsRunning");
            }
        }

        public bool CanStart
        {
            get { return _canStart; }
            set
            {
                _canStart = value;
                OnPropertyChanged("CanStart");
            }
        }

        public DateTime StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                OnPropertyChanged("StartTime");
            }
        }

        public string ElapsedTime
        {
            get { return _elapsedTime; }
            set
            {
                _elapsedTime = value;
                OnPropertyChanged("ElapsedTime");
            }
        }

        public string ProjectName
        {
            get { return _projectName; }
            set
            {
                _projectName = value;
                OnPropertyChanged("ProjectName");
            }
        }

        public int IOCnt
        {
            get { return _ioCnt; }
            set
            {
                _ioCnt = value;
                OnPropertyChanged("IOCnt");
            }
        }

        public ProjectViewModel()
        {
        }

        public void SetProject(IProject project)
        {
            // The old tree's tag view models are disposed before it is replaced, and a null
            // project leaves no IOViewModel.
            IOViewModel?.Dispose();
            IOViewModel = null;
            _project = project;
            if (project == null)
            {
                IOCnt = 0;
                return;
            }
            ProjectName = _project.Name;
            var svr = _project.PlugIns["IOLink"] as IOLinkServer;
            List<string> deviceGroupNameList = new List<string>();
            // A missing plug-in makes this expression null, and the loop is then skipped.
            if (svr?.DAQManager?.DeviceGroupNames != null)
            foreach (var res in svr?.DAQManager?.DeviceGroupNames)  
            {
                var str = res.Name;
                var strs = str.Split('.');
                // With more than two segments only the first is renamed; shorter names rename only
                // a leading "IO", as the device paths do.
                if (strs.Length>2)
                {
                    strs[0] = "设备集合";
                    var str1 = string.Join(".", strs);
                    deviceGroupNameList.Add(str1);
                }
                else
                {
                    // "IO" becomes "设备集合" because Substring(2) of "IO" is empty, and "IO.A"
                    // becomes "设备集合.A"; other names stay as they are.
                    deviceGroupNameList.Add(str == "IO" || str.StartsWith("IO.") ? "设备集合" + str.Substring(2) : str);
                }

            }
            // Without the plug-in or its manager the device list is null, so IOViewModel's
            // constructor returns early and its tree stays null.
            IOViewModel = new IOViewModel(deviceGroupNameList, svr?.DAQManager?.Devices.Values.ToList()); //添加设备
            // Sums tag counts over all devices, e.g. devices with 3 and 5 tags give 8; the result
            // is 0 when there is no DAQ manager.
            IOCnt = svr?.DAQManager?.Devices.Values.Sum(m => m.IoTags.Count) ?? 0;
        }

        public void Dispose()
        {
            IOViewModel?.Dispose();
        }
    }
}
