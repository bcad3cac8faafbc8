/*
 * Names the value kinds a validation can target; None is the default zero value.
 */
using System;

namespace Privobex.Web.Controls
{
    public enum ValidationType
    {
        None,
        Integer,
        Double,
        Date
    }
}
