/*
 * Builds the contact tree: groups hold sub-groups and contacts, and each contact holds phones,
 * emails and a daily time window for notices. Every child collection is created on first read with
 * its holder as owner, so callers can add to a collection without creating it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Resource
{
    /// <summary>
    /// 联系人分组：子分组和联系人
    /// </summary>
    public class ContactGroup : BaseResource, IObjCollection
    {
        private ObjectCollection<ContactGroup, ContactGroup> _contactGroups;
        private ObjectCollection<ContactGroup, Contact> _contacts;

        public ObjectCollection<ContactGroup, ContactGroup> ContactGroups
        {
            get => _contactGroups ?? (_contactGroups = new ObjectCollection<ContactGroup, ContactGroup>(this));
            set => _contactGroups = value;
        }

        public ObjectCollection<ContactGroup, Contact> Contacts
        {
            get => _contacts ?? (_contacts = new ObjectCollection<ContactGroup, Contact>(this));
            set => _contacts = value;
        }

        public List<IBaseObject> GetValues()
        {
            // Sub-groups come before contacts in the returned list.
            return ContactGroups.Cast<IBaseObject>().Concat(Contacts).ToList();
        }

        public bool IsUniqueName(string name, IObjCollection parent)
        {
            // A name is taken if a sub-group or a contact in this group uses it. Deeper levels and
            // the parent argument are not checked, so the same name may appear in different
            // groups.
            return ContactGroups[name] == null && Contacts[name] == null;
        }
    }

    /// <summary>
    /// 联系人：电话、邮箱和接收通知的时间段
    /// </summary>
    public class Contact : BaseResource
    {
        private ObjectCollection<Contact, Phone> _phones;
        private ObjectCollection<Contact, Email> _emails;

        public ObjectCollection<Contact, Phone> Phones
        {
            // Phones and emails work the same way: each collection is created on first read, with
            // the contact as owner.
            get => _phones ?? (_phones = new ObjectCollection<Contact, Phone>(this));
            set => _phones = value;
        }

        public ObjectCollection<Contact, Email> Emails
        {
            get => _emails ?? (_emails = new ObjectCollection<Contact, Email>(this));
            set => _emails = value;
        }

        /// <summary>
        /// 发送时间段开始（只用时分）
        /// </summary>
        public DateTime Start { get; set; }

        /// <summary>
        /// 发送时间段结束（只用时分）
        /// </summary>
        public DateTime Stop { get; set; }

        /// <summary>
        /// 标签
        /// </summary>
        public string Mark { get; set; }
    }

    /// <summary>
    /// 联系人电话
    /// </summary>
    public class Phone : BaseResource
    {
        /// <summary>
        /// Stored as free text, with no format check here.
        /// </summary>
        public string PhoneNumber { get; set; }
    }

    /// <summary>
    /// 联系人邮箱地址
    /// </summary>
    public class Email : BaseResource
    {
        /// <summary>
        /// Stored as free text, with no format check here.
        /// </summary>
        public string Address { get; set; }
    }
}
