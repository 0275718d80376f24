/*
 * Request to rename or move a layout to a new position.
 */
using System;

namespace HMIServer.Dtos
{
    public class LayoutFileMove
    {
        public string OldName { get; set; }

        public string NewName { get; set; }

        public int Index { get; set; }
    }
}
