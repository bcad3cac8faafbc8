/*
 * Obsolete text input subclass that adds no members of its own.
 */
using System;

namespace Privobex.Web.Controls
{
    [Obsolete("Use AhPasswordInput", true)]
    public class PasswordTextBox : AhTextInput
    {
    }
}
