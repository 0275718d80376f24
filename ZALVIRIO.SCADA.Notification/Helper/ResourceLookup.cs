/*
 * Finds project objects by full name in the running server host's project object table, and
 * expands contact and contact-group paths into the contacts they stand for.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Resource;

namespace ZALVIRIO.SCADA.Notification.Helper
{
    /// <summary>
    /// 按全路径在工程对象表中查找资源
    /// </summary>
    public static class ResourceLookup
    {
        public static T Get<T>(string fullName) where T : class
        {
            if (string.IsNullOrEmpty(fullName))
            {
                return null;
            }
            // An unknown name leaves obj null, and an object of another type also gives null
            // through the as cast.
            ServerHostManager.GetServerHost().Project.Objects.TryGetValue(fullName, out var obj);
            return obj as T;
        }

        /// <summary>
        /// The contacts the paths name; a contact group gives all contacts under it.
        /// </summary>
        public static IEnumerable<Contact> Contacts(IEnumerable<string> fullNames)
        {
            foreach (var fullName in fullNames)
            {
                // Each path is first tried as a contact and only otherwise as a group. Paths that
                // are neither are skipped, and the sequence is built lazily as it is enumerated.
                if (Get<Contact>(fullName) is Contact contact)
                {
                    yield return contact;
                }
                else if (Get<ContactGroup>(fullName) is ContactGroup group)
                {
                    foreach (var item in AllContacts(group))
                    {
                        yield return item;
                    }
                }
            }
        }

        private static IEnumerable<Contact> AllContacts(ContactGroup group)
        {
            // Recurses through nested groups, listing direct contacts first. A contact reached
            // through several groups appears once per path, so callers de-duplicate where that
            // matters.
            return group.Contacts.Concat(group.ContactGroups.SelectMany(AllContacts));
        }
    }
}
