/*
 * Exposes a record's optional creation date and the user name that created it.
 */
using System;

namespace Privobex.Data
{
    public interface ICreationDateRecord
    {
        DateTime? CreatedOn_Date { get; }
        string CreatedBy_User_Name { get; }
    }
}
