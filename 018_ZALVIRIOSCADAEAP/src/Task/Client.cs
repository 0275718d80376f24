/*
 * Declares an empty class with no members.
 */
using System.Threading.Tasks;

namespace ZALVIRIO.SCADA.EAP.Task
{
    public class Client
    {
    }
}
