/*
 * Declares a parameterless query whose result is an SMSType enum value.
 */
using quavelix.Data.Base;
using quavelix.Data.Extensions;
using quavelix.Data.SharedModels;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetSMSPaymentType : QueryBase<Enums.SMSType>
    {
    }
}
