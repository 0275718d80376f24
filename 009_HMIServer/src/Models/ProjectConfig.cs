/*
 * Per-project settings: the default view, the default layout and the default API selector list.
 */
using System.Collections.Generic;
using HMIServer.Models.DataSources;

namespace HMIServer.Models
{
    public class ProjectConfig
    {
        public string DefaultView { get; set; }

        public string DefaultLayout { get; set; }

        public List<APISelector> DefaultAPISelectors { get; set; }
    }
}
