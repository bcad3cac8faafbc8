/*
 * Abstract base for elements whose constructor can take a sequence of T items and add each one as
 * a child control.
 */
using System;
using System.Collections.Generic;

namespace Privobex.Web.Controls.SimpleHtml
{
    public abstract class ListElement<T> : Element
        where T : Element
    {
        protected ListElement( string elementType ) : base( elementType )
        {
        }

        protected ListElement( string elementType, IEnumerable<T> listItems ) : base( elementType )
        {
            if( listItems == null )
                throw new ArgumentNullException( "listItems" );

            // Items are added in enumeration order, and an empty sequence adds no children.
            foreach( var item in listItems )
                this.Controls.Add( item );
        }
    }
}
