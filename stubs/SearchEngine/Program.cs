// Stand-in for the Google, Bing and Yahoo result pages, which cannot be reached from here.
// Usage: SearchEngine.exe PORT PAGES_FILE, where PAGES_FILE has one page a line: url<TAB>title<TAB>snippet.
// Serves /google/search?q=..&start=N, /bing/search?q=..&first=N and /yahoo/search?p=..&b=N on 127.0.0.1,
// ten results a page, in the markup each scrapper reads; a page with an empty title has no title heading.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace SearchEngine
{
    static class Program
    {
        const int PageSize = 10;
        static List<string[]> Pages;

        static void Main(string[] args)
        {
            Pages = File.ReadAllLines(args[1]).Select(l => l.Split('\t')).Where(p => p.Length >= 3).ToList();
            HttpListener Listener = new HttpListener();
            Listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            Listener.Start();
            Console.WriteLine("Serving {0} pages on http://127.0.0.1:{1}/", Pages.Count, args[0]);
            while (true)
            {
                HttpListenerContext Context = Listener.GetContext();
                var Query = Context.Request.QueryString;
                string Html;
                switch (Context.Request.Url.AbsolutePath)
                {
                    case "/google/search": Html = Google(Query["q"], Offset(Query["start"], 0)); break;
                    case "/bing/search": Html = Bing(Query["q"], Offset(Query["first"], 1)); break;
                    case "/yahoo/search": Html = Yahoo(Query["p"], Offset(Query["b"], 1)); break;
                    default: Html = null; break;
                }
                if (Html == null)
                    Context.Response.StatusCode = 404;
                byte[] Body = Encoding.UTF8.GetBytes(Html ?? "Not found");
                Context.Response.ContentType = "text/html; charset=utf-8";
                Context.Response.OutputStream.Write(Body, 0, Body.Length);
                Context.Response.Close();
            }
        }

        /// <summary>
        /// Index of the first result asked for; Google counts from 0, Bing and Yahoo from 1.
        /// </summary>
        static int Offset(string Value, int First)
        {
            int Number;
            return int.TryParse(Value, out Number) && Number > First ? Number - First : 0;
        }

        /// <summary>
        /// Pages whose url contains the site: part and whose title or snippet holds each other word or
        /// quoted phrase, ignoring case.
        /// </summary>
        static List<string[]> Search(string Query)
        {
            string Site = "";
            List<string> Terms = new List<string>();
            foreach (Match Term in Regex.Matches(Query ?? "", "\"([^\"]*)\"|\\S+"))
            {
                if (Term.Groups[1].Success)
                    Terms.Add(Term.Groups[1].Value);
                else if (Term.Value.StartsWith("site:", StringComparison.OrdinalIgnoreCase))
                    Site = Term.Value.Substring(5);
                else
                    Terms.Add(Term.Value);
            }
            return Pages.Where(p => Holds(p[0], Site) && Terms.All(t => Holds(p[1], t) || Holds(p[2], t))).ToList();
        }

        static bool Holds(string Text, string Part)
        {
            return Text.IndexOf(Part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Writes one result page: each result through Result, then the next-page link while more remain.
        /// </summary>
        static string Page(string Query, int Start, Func<string, string, string, string> Result, string NextLink)
        {
            List<string[]> Found = Search(Query);
            StringBuilder Html = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>");
            Html.Append(WebUtility.HtmlEncode(Query)).Append("</title></head><body>");
            foreach (string[] p in Found.Skip(Start).Take(PageSize))
                Html.Append(Result(WebUtility.HtmlEncode(p[0]), WebUtility.HtmlEncode(p[1]), WebUtility.HtmlEncode(p[2])));
            if (Start + PageSize < Found.Count)
                Html.AppendFormat(NextLink, Uri.EscapeDataString(Query));
            return Html.Append("</body></html>").ToString();
        }

        static string Google(string Query, int Start)
        {
            return Page(Query, Start,
                (Url, Title, Snippet) => $"<div class=\"MjjYud\"><div class=\"tF2Cxc\">{(Title == "" ? "" : $"<a href=\"{Url}\"><h3 class=\"LC20lb\">{Title}</h3></a>")}<div class=\"IsZvec\">{Snippet}</div></div></div>",
                "<a id=\"pnnext\" href=\"/google/search?q={0}&amp;start=" + (Start + PageSize) + "\">Next</a>");
        }

        static string Bing(string Query, int Start)
        {
            return Page(Query, Start,
                (Url, Title, Snippet) => $"<li class=\"b_algo\">{(Title == "" ? "" : $"<h2><a href=\"{Url}\">{Title}</a></h2>")}<div class=\"b_attribution\">{Url}</div><p>{Snippet}</p></li>",
                "<a class=\"sb_pagN sb_pagN_bp b_widePag sb_bp \" href=\"/bing/search?q={0}&amp;first=" + (Start + PageSize + 1) + "\">Next</a>");
        }

        static string Yahoo(string Query, int Start)
        {
            return Page(Query, Start,
                (Url, Title, Snippet) => $"<div class=\"dd algo algo-sr\">{(Title == "" ? "" : $"<h3 class=\"title ov-h w-100p\"><a href=\"{Url}\">{Title}</a></h3>")}<div class=\"compText aAbs\">{Snippet}</div></div>",
                "<a class=\"next\" href=\"/yahoo/search?p={0}&amp;b=" + (Start + PageSize + 1) + "\">Next</a>");
        }
    }
}
