/*
 * Adds DataAnnotations validation to view models through IDataErrorInfo. The indexer validates one
 * property by name, and Error validates the whole object and builds a readable message that ends
 * with whatever OtherError returns. Dispose and OtherError are empty virtual hooks for subclasses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;

namespace ZALVIRIO.SCADA.UICommon.ViewModel
{
    public class UIModel : NotifyPropertyChanged, IDataErrorInfo, IDisposable
    {
        public string this[string columnName]
        {
            get
            {
                List<ValidationResult> validationResultList = new List<ValidationResult>();

                ValidationContext validationContext = new ValidationContext(this, null, null);
                validationContext.MemberName = columnName;

                // columnName must name a public property of the runtime type; otherwise
                // GetProperty returns null and the call throws. Messages from several failing
                // attributes are joined one per line.
                Validator.TryValidateProperty(this.GetType().GetProperty(columnName).
                                                GetValue(this, null), validationContext, validationResultList);
                if (validationResultList.Count > 0)
                {
                    return string.Join(Environment.NewLine, validationResultList.Select(r => r.ErrorMessage).ToArray());
                }
                return string.Empty;
            }
        }

        public virtual void Dispose()
        {

        }
        public string Error
        {
            get
            {
                List<ValidationResult> validationResultList = new List<ValidationResult>();
                ValidationContext validationContext = new ValidationContext(this, null, null);

                // Passing true checks every validation attribute, not only Required.
                Validator.TryValidateObject(this, validationContext, validationResultList, true);
                if (validationResultList.Count > 0)
                {
                    string errorStr = "";
                    foreach (ValidationResult result in validationResultList)
                    {
                        // A result is written once for each member it names, and not at all if it
                        // names none.
                        foreach (string memberName in result.MemberNames)
                        {
                            if (this.GetType().GetProperty(memberName).GetCustomAttributes(typeof(DisplayNameAttribute), false).Count() > 0)
                            {
                                // With a DisplayName the line reads, for example, "Port设置不正确:
                                // must be 1-65535" followed by "\n\r"; without one only the
                                // message and "\n\r" are added.
                                errorStr += ((DisplayNameAttribute[])(this.GetType().GetProperty(memberName).GetCustomAttributes(typeof(DisplayNameAttribute), false)))[0].DisplayName + "设置不正确:   " + result.ErrorMessage + "\n\r";
                            }
                            else
                            {
                                errorStr += result.ErrorMessage + "\n\r";
                            }
                        }
                    }
                    return errorStr + OtherError();
                }
                else
                {
                    // With no attribute errors, the text is whatever OtherError returns, which is
                    // empty by default.
                    return string.Empty + OtherError();
                }
            }
        }

        public virtual string OtherError()
        {
            return string.Empty;
        }
    }
}
