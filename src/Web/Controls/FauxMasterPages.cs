/*
 * Holds four page templates, each parsed once when the class is first used and then shared by
 * every render. The caller fills the placeholders by passing objects whose public property names
 * match the names in brackets. Title and similar text values are HTML-encoded when they come from
 * ordinary properties. HeadContent, MainContent and the bar slots are written as markup only when
 * the property is a control or a writer action.
 */
namespace Privobex.Web.Controls;
public static class FauxMasterPages
{
    /// <summary>
    /// RedirectUrl, TriggerRefresh and CloseArgs sit unquoted inside script, so whatever the
    /// replacement writes becomes JavaScript source. An ordinary property is written HTML-encoded
    /// through ToString, not as a quoted JavaScript string, and a placeholder with no matching
    /// property writes nothing, leaving "var x = ;". The script checks whether it is loaded in a
    /// parent iframe whose name equals window.name and whose page has the dialog plugin. If so, it
    /// redirects the parent or fires dialogclose and removes the iframe; otherwise it redirects or
    /// reloads window.opener and closes itself.
    /// </summary>
    public static FauxMasterPage CloseModalPage { get; } = FauxMasterPage.Parse(
        """
        <!DOCTYPE html>
        <html xmlns="http://www.w3.org/1999/xhtml">
        <head>
            <title>Please Close</title>
            <script type="text/javascript">
                function closeModal() {
                    var redirectUrl = $[RedirectUrl];
                    var triggerRefresh = $[TriggerRefresh];
                    var closeArgs = $[CloseArgs];

                    if (parent.jQuery && parent.jQuery.fn.inedojq_frameddialog && parent.jQuery('iframe[name=\"' + window.name + '\"]').length) {
                        if (redirectUrl) {
                            parent.location.href = redirectUrl;
                        } else {
                            parent.jQuery('iframe[name=\'' + window.name + '\']').trigger('dialogclose', { refreshOnClose: triggerRefresh, closeArgs: closeArgs }).attr('src', 'about:blank').remove();
                        }
                    } else {
                        if (redirectUrl)
                            window.opener.location.href = redirectUrl;
                        else
                            window.opener.location.reload(true);

                        window.close();
                    }
                }
            </script>
        </head>
        <body onload="closeModal();">
        </body>
        </html>
        """);

    /// <summary>
    /// Dialog layout: the main content sits in a scrolling div with padding.
    /// </summary>
    public static FauxMasterPage ModalPage { get; } = FauxMasterPage.Parse(
        """
        <!DOCTYPE html>
        <html lang="$[Language]">
        <head>
            <title>$[Title]</title>
            $[HeadContent]
        </head>
        <body>
            <div>
                <div style="overflow: auto;" id="divOverflow">
                    <div style="padding: 10px;">
                        $[MainContent]
                    </div>
                </div>
            </div>
        </body>
        </html>
        """);

    /// <summary>
    /// Full-page layout with a fixed browser-support notice, notification and navigation slots, and
    /// a footer. ProductName is used inside an id attribute, so its value becomes part of that id.
    /// </summary>
    public static FauxMasterPage NonModalPage { get; } = FauxMasterPage.Parse(
        """
        <!DOCTYPE html>
        <html lang="$[Language]">
        <head>
            <title>$[Title]</title>
            $[HeadContent]
        </head>
        <body>
            <div class="ie-message content-container">
                <div class="content">
                    Internet Explorer is no longer supported. Many things will still work, but your experience will be degraded and some things won't function. Please use a modern browser such as Edge, Chrome, or Firefox.
                </div>
            </div>
            $[NotificationBar]
            <div class="content-container" id="navigation-bar">
                $[NavigationBar]
            </div>

            $[MainContent]

            <div class="content-container" id="footer">
                <div class="content">
                    <div>
                        <p>$[ProductDescription]</p>
                    </div>
                    <div>
                        <p class="version-number">Version <span id="$[ProductName]_Version">$[ProductVersion]</span></p>
                        <p class="current-user">$[CurrentUser]</p>
                    </div>
                </div>
            </div>
        </body>
        </html>
        """);

    /// <summary>
    /// Bare layout holding only the head slots and the main content.
    /// </summary>
    public static FauxMasterPage PopupWindowPage { get; } = FauxMasterPage.Parse(
        """
        <!DOCTYPE html>
        <html lang="$[Language]">
        <head>
            <title>$[Title]</title>
            $[HeadContent]
        </head>
        <body>
            $[MainContent]
        </body>
        </html>
        """);
}
