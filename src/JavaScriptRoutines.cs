/*
 * Static helpers for scripting the page in a WinForms WebBrowser. They call a named page function,
 * add a script element to the document head, or run a script string through execScript. All three
 * methods are private, so only this class can reach them.
 */
using System;
using System.Windows.Forms;

namespace SocialMediaPhoneExtractor
{
    public static class JavaScriptRoutines
    {
        private static void InvokeJsFunction(WebBrowser WB, string functionName)
        {
            // A document must already be loaded, because Document is used here with no null check.
            WB.Document.InvokeScript(functionName);
        }

        private static void RegisterJsFunction(WebBrowser WB, string function)
        {
            HtmlDocument doc = WB.Document;
            if (doc != null)
            {
                // The new script goes under the page head.
                HtmlElement head = doc.GetElementsByTagName("head")[0];
                HtmlElement script = doc.CreateElement("script");
                if (script != null)
                {
                    // The script text is set through the mshtml interface behind the element's
                    // DomElement.
                    mshtml.IHTMLScriptElement mshtmlElement = (mshtml.IHTMLScriptElement)script.DomElement;
                    mshtmlElement.text = function;
                    head.AppendChild(script);
                }
            }
        }

        private static void RunScript(WebBrowser WB, string jScript)
        {
            // execScript is passed the code and its language name as two arguments.
            WB.Document.InvokeScript("execScript", new Object[] { jScript, "JavaScript" });
        }
    }
}
