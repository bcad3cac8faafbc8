/*
 * Exposes a record's optional last-modification date and the user name that last modified it.
 */
using System;

namespace Privobex.Data
{
    public interface IModificationDateRecord
    {
        DateTime? ModifiedOn_Date { get; }
        string ModifiedBy_User_Name { get; }
    }
}
