using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SocialMediaPhoneExtractor
{
    /// <summary>
    /// Finds elements of the page shown in a WebBrowser.
    /// </summary>
    public static class WebScraper
    {
        public static List<HtmlElement> GetHTMLElementsCollectionByClassExactly(WebBrowser WB, string Tag, string ClassName)
        {
            return GetHTMLElementsCollectionByClass(WB, Tag, ClassName);
        }

        /// <summary>
        /// The whole class attribute must equal ClassName.
        /// </summary>
        public static List<HtmlElement> GetHTMLElementsCollectionByClass(WebBrowser WB, string Tag, string ClassName)
        {
            return WB.Document.GetElementsByTagName(Tag).Cast<HtmlElement>().Where(e => e.GetAttribute("className") == ClassName).ToList();
        }

        public static List<HtmlElement> GetHTMLElementsCollectionByClass(HtmlElement Element, string Tag, string ClassName)
        {
            return GetHTMLElementsCollectionByTag(Element, Tag).Where(e => e.GetAttribute("className") == ClassName).ToList();
        }

        /// <summary>
        /// ClassName may be any part of the class attribute.
        /// </summary>
        public static List<HtmlElement> GetHTMLElementsCollectionBySimilarClass(HtmlElement Element, string Tag, string ClassName)
        {
            return GetHTMLElementsCollectionByTag(Element, Tag).Where(e => e.GetAttribute("className").Contains(ClassName)).ToList();
        }

        public static List<HtmlElement> GetHTMLElementsCollectionByTag(HtmlElement Element, string Tag)
        {
            return Element.GetElementsByTagName(Tag).Cast<HtmlElement>().ToList();
        }

        /// <summary>
        /// Null when the page has no element of that tag with that id.
        /// </summary>
        public static HtmlElement GetHTMLElementById(WebBrowser WB, string Tag, string Id)
        {
            HtmlElement Element = WB.Document.GetElementById(Id);
            if (Element != null && Element.TagName.Equals(Tag, StringComparison.OrdinalIgnoreCase))
                return Element;
            return null;
        }
    }
}
