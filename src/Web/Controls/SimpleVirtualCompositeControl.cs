/*
 * Obsolete page control whose constructors pass nothing, one content object or a content array
 * straight on to SimplePageControl.
 */
using System;

namespace Privobex.Web.Controls
{
    [Obsolete("Use SimplePageControl", true)]
    public class SimpleVirtualCompositeControl : SimplePageControl
    {
        public SimpleVirtualCompositeControl()
        {
        }

        public SimpleVirtualCompositeControl(object content)
            : base(content)
        {
        }

        public SimpleVirtualCompositeControl(params object[] content)
            : base(content)
        {
        }
    }
}
