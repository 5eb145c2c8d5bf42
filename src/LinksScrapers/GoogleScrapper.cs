/*
 * Collects '+'-prefixed phone numbers from search result pages and lists them in the main form's
 * grid, together with each result's title, text, link and link host. There are two ways to do
 * this. GetLinksAsync reads pages already loaded in a WinForms WebBrowser on the caller's thread.
 * StartFetching stores the query URL and type in fields and starts a thread that runs DoPosting,
 * which drives Chrome through Selenium. Both work page by page: wait for result blocks, pull a
 * number out of each block's text with the same regex, skip numbers already in the grid, then move
 * to the next page until none is left or a wait times out; StopFetching aborts the worker thread
 * and quits the shared ChromeDriver.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SocialMediaPhoneExtractor;
using System.Text.RegularExpressions;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Interactions;
namespace SocialMediaPhoneExtractor.LinksScrapers
{
    /// <summary>
    /// StartFetching sets the instance state, which DoPosting uses on its worker thread and
    /// StopFetching uses afterwards; GetLinksAsync and the other helpers are static and take the
    /// form as a parameter.
    /// </summary>
    public class GoogleScrapper

    {

        /// <summary>
        /// Form whose dgvResults grid, status label and progress bar DoPosting updates.
        /// </summary>
        MainForm mainForm;
        /// <summary>
        /// Grid whose Invoke moves DoPosting's UI updates onto the thread that owns the form's
        /// controls.
        /// </summary>
        DataGridView _dgvResults;
        /// <summary>
        /// Worker thread running DoPosting; it stays null until StartFetching runs, and
        /// StopFetching aborts and joins it.
        /// </summary>
        Thread FetchingThread;

        /// <summary>
        /// Address DoPosting opens first; it goes straight to GoToUrl, so it must be a full URL.
        /// </summary>
        string qry = "";


        bool Emailfetch = false;


        /// <summary>
        /// Compared ordinally with "youtube.com/" in DoPosting; an exact match switches waits and
        /// result lookups from div.tF2Cxc to div.MjjYud, and any other value keeps the default.
        /// </summary>
        string type = "";
        
        /// <summary>
        /// Null until DoPosting creates it; DoPosting quits it when paging ends or fails, and
        /// StopFetching quits it on request.
        /// </summary>
        OpenQA.Selenium.Chrome.ChromeDriver ChromeDrv;




        /// <summary>
        /// Returns an empty string for null and otherwise removes each "&amp;#x27" sequence; a
        /// following ';' stays, so "it&amp;#x27;s" becomes "it;s".
        /// </summary>
        static string ClearValue(string Value)
        {
            if (Value == null)
            {
                return "";
            }
            return Value.Replace("&#x27", "");
        }
        /// <summary>
        /// Scans every grid row and reports whether its "phonenumber" cell equals the given value,
        /// ignoring case. ToString is called on each of those cells, so every row needs a value
        /// there. Callers pass the cleaned number, so "+4930123" matches a row only in that exact
        /// form and not as "+49 30 123".
        /// </summary>
        static bool CheckDuplicate(DataGridView dgvResults, string email)
        {
            bool item = false;
            for (int i = 0; i < dgvResults.Rows.Count; i++)
            {
                if (dgvResults.Rows[i].Cells["phonenumber"].Value.ToString().ToLower() == email.ToLower())
                {
                    item = true;
                    break;
                }
            }
            return item;
        }
        /// <summary>
        /// Adds rows straight to mainForm's controls, so it must run on the thread that owns them.
        /// Each pass over a page extracts numbers, then follows the "pnnext" link and waits for the
        /// browser to move. It returns when no next link exists, when the user stops, when the demo
        /// cap is reached or when navigation stalls.
        /// </summary>
        public static async Task GetLinksAsync(System.Windows.Forms.WebBrowser WB, MainForm mainForm)
        {
            // Holds the next-page link of the current pass; the check at the end of the outer loop
            // uses it to decide whether to page on.
            HtmlElement gotonext = null;

            while (true)
            {
                // Waits in 10-second steps, up to three, until result blocks exist. The await lets
                // other work on the calling thread run meanwhile.
                int waits = 0;
                while (WebScraper.GetHTMLElementsCollectionByClassExactly(WB, "div", "tF2Cxc").Count <= 0 && waits++ < 3)
                {
                    await Task.Delay(10000);
                }

                List<DataItem> ListDataItemsResults = new List<DataItem>();

                foreach (var item in WebScraper.GetHTMLElementsCollectionByClassExactly(WB, "div", "tF2Cxc"))
                {
                    DataItem data = new DataItem();

                    var h3 = WebScraper.GetHTMLElementsCollectionBySimilarClass(item, "h3", "LC20lb");
                    if (h3.Count > 0)
                    {
                        try
                        {
                            data.BusinessName = h3[0].InnerText;
                            // The title's parent is taken as the result link, and "https" becomes
                            // "http" anywhere in the string. Any failure here is swallowed and
                            // leaves the fields unset, so the fallback below can still try.
                            data.DetailsLink = h3[0].Parent.GetAttribute("href").Replace("https", "http");
                        }
                        catch (Exception) { }
                    }
                    if (data.DetailsLink == null || data.DetailsLink == "")
                    {
                        var div = WebScraper.GetHTMLElementsCollectionBySimilarClass(item, "div", "TbwUpd");
                        if (div.Count > 0)
                        {
                            data.DetailsLink = div[0].Parent.GetAttribute("href").Replace("https", "http");
                        }
                    }
                    if (!string.IsNullOrEmpty(data.DetailsLink))
                    {
                        data.Category = new Uri(data.DetailsLink).Host;
                    }
                    var address = WebScraper.GetHTMLElementsCollectionByClass(item, "div", "IsZvec");
                    if (address.Count > 0 && address[0].InnerText != null && address[0].InnerText != "")
                    {
                        // Commas and semicolons turn into '-' and are then dropped along with
                        // every '-' and the brackets, so "(030) 123-4567" becomes "030 1234567".
                        // Adding '+' after "Tel: ", "Tel.: " or "call " lets local numbers match
                        // the regex below, and "++" collapses when the number already had a plus.
                        data.Address = address[0].InnerText.Replace(";", "-").Replace(",", "-").Replace("-", "").Replace("(", "").Replace(")", "").Replace(" ...", ".").Replace("Tel: ", "Tel: +").Replace("Tel.: ", "Tel.: +").Replace("call ", "call +").Replace("++", "+");
                    }


                    else
                    {
                        data.Address = "";
                    }

                    // Matches '+' followed by 10 to 17 digits, spaces, dots, slashes or hyphens.
                    // For "Tel: +030 1234567" the match is "+030 1234567"; its 10 digits pass the
                    // more-than-7 test, and removing the separators stores "+0301234567".
                    var regex = new Regex(@"(?:\+)[0-9\s.\/-]{10,17}");

                    // The title is searched before the snippet, so a number in the title wins.
                    Match match = regex.Match(data.BusinessName + data.Address);

                    if (match.Success && match.Value.Count(Char.IsDigit) > 7)
                    {
                        data.Email = match.Value.Replace("/", "").Replace(" ", "").Replace(".", "").Replace("-", "");
                    }








                    if (data.DetailsLink != null && data.DetailsLink != "")
                    {

                        // Results without a number, or whose number is already in the grid, are
                        // skipped; this also drops repeats across pages.
                        if (!string.IsNullOrEmpty(data.Email) && !CheckDuplicate(mainForm.dgvResults, data.Email))
                        {
                            ListDataItemsResults.Add(data);
                            mainForm.dgvResults.Rows.Add(data.Email, data.BusinessName, data.Address, data.DetailsLink, data.Category, data.Phone);

                            mainForm.tssLabelListed.Text = String.Format("{0} items listed", mainForm.dgvResults.Rows.Count);
                            mainForm.tssLabelListed.Invalidate();
                        }
                    }


                    // The cap is checked after each result, so in demo mode the page loop stops
                    // once the grid holds 35 rows. The check after the loop then shows the
                    // purchase message and returns.
                    if (Program.IsDemoVersion && mainForm.dgvResults.Rows.Count >= 35)
                    {
                        break;
                    }
                    if (Program.IsStopped())
                    {
                        return;
                    }


                    // Pumps pending messages so the new rows repaint while this loop keeps the
                    // thread busy.
                    Application.DoEvents();
                }



                // Progress is reset after each page.
                mainForm.tsProgress.Value = 0;


                if (Program.IsDemoVersion && mainForm.dgvResults.Rows.Count >= 35)
                {
                    MessageBox.Show("Please purchase Full licence");
                    return;

                }


                string[] siguiente = new string[] { "Weiter", "Next", "Siguiente", "Avanti", "Suivant", "Sljedeća", "Volgende", "Następna", "Mais", "Próximo", "Следующая", "Επόμενη", "अगला", "التالية", "Sonraki", "Następna", "下一页" };

                // The next page is found only through the element with id "pnnext".
                var nextLinkById = WebScraper.GetHTMLElementById(WB, "a", "pnnext");
                if (nextLinkById == null)
                {
                    gotonext = null;
                }
                else
                {
                    bool changed = false;
                    if (nextLinkById != null)
                    {
                        gotonext = nextLinkById;
                        WB.Navigate(gotonext.GetAttribute("href"));
                        changed = true;

                    }

                    if (!changed)
                    {
                        mainForm.tsProgress.Value = 0;
                        
                    MessageBox.Show(Program.LanguagesManager.WorkIsDone);
                        return;
                    }
                    else
                    {

                        // Waits in 3-second sleeps, pumping messages, first for the URL to change
                        // and then for loading to finish. Both loops share tryingcount, so
                        // together they allow 16 sleeps, about 48 seconds, before the run ends
                        // with the done message.
                        int tryingcount = 0;
                        string url = WB.Url.ToString();

                        while (WB.Url.ToString() == url)
                        {

                            if (tryingcount > 15)
                            {
                                gotonext = null; mainForm.tsProgress.Value = 0;
                               
                    MessageBox.Show(Program.LanguagesManager.WorkIsDone);
                                return;
                            }
                            Thread.Sleep(3000); Application.DoEvents(); tryingcount++;
                        }

                        while (WB.IsBusy)
                        {
                            if (tryingcount > 15)
                            {
                                gotonext = null; mainForm.tsProgress.Value = 0;
                               
                    MessageBox.Show(Program.LanguagesManager.WorkIsDone);
                                return;
                            }
                            Thread.Sleep(3000); Application.DoEvents(); tryingcount++;

                        }
                    }

                }

                // A null gotonext, set when no next link exists, ends paging.
                if (gotonext == null)
                {
                    break;
                }
            }

            // Reached only when no next link was found; every other exit returns earlier.
            mainForm.tsProgress.Value = 0;
            
            MessageBox.Show(Program.LanguagesManager.WorkIsDone);




        }


        /// <summary>
        /// Finds the first row whose fourth cell, the link column in the Rows.Add order, equals the
        /// item's link. It then sets the progress bar from ProgressValue with the fraction cut off,
        /// so 42.7 gives 42. A value of 100 or more leaves the bar as it is, and when no row
        /// matches nothing changes.
        /// </summary>
        private static void UpdateTable(DataItem Item, MainForm mainForm, float ProgressValue)
        {
            for (int i = 0; i < mainForm.dgvResults.Rows.Count; ++i)
            {
                if (mainForm.dgvResults.Rows[i].Cells[3].Value.ToString() == Item.DetailsLink)
                {
                    if (ProgressValue < 100)
                    {
                        mainForm.tsProgress.Value = (int)ProgressValue;
                    }

                    Application.DoEvents();
                    return;
                }
            }



        }

        /// <summary>
        /// Saves the arguments in fields for DoPosting, starts it on a new thread and returns at
        /// once. Each call replaces FetchingThread, so StopFetching reaches only the latest thread.
        /// </summary>
        public void StartFetching(string qry, MainForm mainForm, DataGridView dgvResults, bool chkEmail, string type)
        {
            this.qry = qry;
            this.mainForm = mainForm;
            _dgvResults = dgvResults;
            Emailfetch = chkEmail;
            this.type = type;
            FetchingThread = new Thread(DoPosting);
            FetchingThread.Start();

        }



        /// <summary>
        /// Opens Chrome, loads qry and loops over pages, adding rows through _dgvResults.Invoke.
        /// Paging ends when a page shows no results, or when clicking next or loading more leaves
        /// the page unchanged for about 21 seconds; each of these endings quits the driver.
        /// </summary>
        public void DoPosting()
        {
            {



                try
                {
                    // Hiding the command window keeps the driver console from showing; commands
                    // time out after 3 minutes and page loads after 30 seconds.
                    ChromeDriverService defaultService = OpenQA.Selenium.Chrome.ChromeDriverService.CreateDefaultService();
                    defaultService.HideCommandPromptWindow = true;
                    ChromeDrv = new OpenQA.Selenium.Chrome.ChromeDriver(defaultService, new OpenQA.Selenium.Chrome.ChromeOptions(), TimeSpan.FromMinutes(3));
                    ChromeDrv.Manage().Timeouts().PageLoad = TimeSpan.FromSeconds(30);

                }
                catch (Exception ex)
                {


                    // If driver creation fails, the error is logged and shown, and the search ends.
                    Log(ex.Message);
                    MessageBox.Show(ex.Message);
                    return;
                }

                try
                {



                    // From here on, any exception, including a timeout, is logged and the driver
                    // is quit without a message to the user.
                    ChromeDrv.Navigate().GoToUrl(qry);



                    while (true)
                    {

                        if (type.Equals("youtube.com/"))
                        {
                            // While a div.HTjtHe is shown with display: block, the loop polls
                            // every 3 seconds for as long as that div stays shown.
                            if (ChromeDrv.FindElements(By.CssSelector("div.HTjtHe")).Count >= 0)
                            {
  while (ChromeDrv.FindElements(By.CssSelector("div[class='HTjtHe'][style*='display: block']")).Count > 0)
                            {
                               
                                Thread.Sleep(3000);
                            }

                            }


                        // Same 7-sleep wait as in the other branch, here for div.MjjYud.
                        int waits = 0;
                        while (ChromeDrv.FindElements(By.CssSelector("div.MjjYud")).Count <= 0 && waits++ < 7)
                            {
                                
                                Thread.Sleep(3000);
                            }
                        }
                        else
                        {

                            if (ChromeDrv.FindElements(By.CssSelector("div.HTjtHe")).Count >= 0)
                            {
  while (ChromeDrv.FindElements(By.CssSelector("div[class='HTjtHe'][style*='display: block']")).Count > 0)
                            {
                                
                                Thread.Sleep(3000);
                            }
                            }
                          

                            // Waits up to about 21 seconds for a result container. A page without
                            // any then ends paging below.
                            int waits = 0;
                            while (ChromeDrv.FindElements(By.CssSelector("div.tF2Cxc")).Count <= 0 && waits++ < 7)
                            {
                                
                                Thread.Sleep(3000);
                            }
                        }




                        List<DataItem> ListDataItemsResults = new List<DataItem>();

                        // The full list is read again on every pass. After a load-more click the
                        // earlier results are parsed again, and only the duplicate check keeps
                        // them out of the grid.
                        ReadOnlyCollection<IWebElement> results = ChromeDrv.FindElements(By.CssSelector("div.tF2Cxc"));

                        if (type.Equals("youtube.com/"))
                        {
                            results = ChromeDrv.FindElements(By.CssSelector("div.MjjYud"));
                        }


                        Log("Result" + results.Count);
                        if (results.Count > 0)
                        {

                            for (int i = 0; i < results.Count; i++)
                            {

                                // Selenium's FindElement throws when nothing matches, so a result
                                // with neither a title heading nor the fallback div is dropped by
                                // the empty catch below.
                                // The heading is looked up with FindElements, so that a result
                                // without it reaches the fallback.
                                try
                                {
                                    DataItem data = new DataItem();

                                    var h3 = results[i].FindElements(By.CssSelector("h3.LC20lb")).FirstOrDefault();
                                    if (h3 != null)
                                    {
                                        data.BusinessName = h3.Text;
                                        // The heading's parent element supplies the href; unlike
                                        // GetLinksAsync, this path leaves the scheme as it is.
                                        data.DetailsLink = h3.FindElement(By.XPath("parent::*")).GetAttribute("href");
                                    }

                                    if (data.DetailsLink == null || data.DetailsLink == "")
                                    {
                                        var div = results[i].FindElement(By.CssSelector("div.TbwUpd"));

                                        data.DetailsLink = div.FindElement(By.XPath("parent::*")).GetAttribute("href");

                                    }
                                    // A link left null by a missing href attribute passes this
                                    // test; new Uri then throws and the catch drops the result.
                                    if (data.DetailsLink != "")
                                    {
                                        data.Category = new Uri(data.DetailsLink).Host;
                                    }

                                    // Uses the whole text of the result block, not just a snippet,
                                    // and adds no '+' as GetLinksAsync does, so only numbers
                                    // already written with '+' match.
                                    data.Address = results[i].Text.Replace(";", "-").Replace(",", "-");


                                    var regex = new Regex(@"(?:\+)[0-9\s.\/-]{10,17}");

                                    Match match = regex.Match(data.BusinessName + data.Address);

                                    if (match.Success && match.Value.Count(Char.IsDigit) > 7)
                                    {
                                        data.Email = match.Value.Replace("/", "").Replace(" ", "").Replace(".", "").Replace("-", "");
                                    }

                                    if (data.DetailsLink != null && data.DetailsLink != "")
                                    {

                                        if (!string.IsNullOrEmpty(data.Email) && !CheckDuplicate(mainForm.dgvResults, data.Email))
                                        {
                                            ListDataItemsResults.Add(data);
                                            // Invoke runs the update on the grid's owning thread
                                            // and waits for it; data is declared inside the loop,
                                            // so each call sees its own item.
                                            _dgvResults.Invoke(new MethodInvoker(() =>
                                            {
                                                mainForm.dgvResults.Rows.Add(data.Email, data.BusinessName, data.Address, data.DetailsLink, data.Category, data.Phone);
                                                // The row count comes first, followed by the
                                                // language manager's localized word.
                                                mainForm.tssLabelListed.Text = String.Format("{0} " + Program.LanguagesManager.listed, mainForm.dgvResults.Rows.Count);
                                                mainForm.tssLabelListed.Invalidate();
                                            }));

                                        }
                                    }





                                }
                                catch (Exception ex)
                                {


                                }


                            }


                            // When a next link exists, the code clicks it and waits: 3 seconds,
                            // then 1-second polls until the URL changes, giving up after 21 polls,
                            // about 24 seconds in all.
                            if (ChromeDrv.FindElements(By.CssSelector("a#pnnext")).Count > 0)
                            {
                                int ct = 0;
                                string OldUrl = ChromeDrv.Url;


                                ChromeDrv.FindElement(By.CssSelector("a#pnnext")).Click();

                                Thread.Sleep(3000);
                                while (ChromeDrv.Url == OldUrl)
                                {
                                    Thread.Sleep(1000);
                                    Application.DoEvents();
                                    ct++;
                                    if (ct > 20)
                                    {
                                        ChromeDrv.Quit();
                                        MessageBox.Show(Program.LanguagesManager.WorkIsDone);
                                        return;
                                    }
                                }
                            }


                            else
                            {

                                // Without a next link, the page is treated as one that loads more
                                // results in place, and the count of result blocks before the
                                // click is the baseline.
                                int countresults = ChromeDrv.FindElements(By.CssSelector("div.tF2Cxc")).Count;

                                if (type.Equals("youtube.com/"))
                                {
                                    countresults = ChromeDrv.FindElements(By.CssSelector("div.MjjYud")).Count;
                                }



                                Actions actions = new Actions(ChromeDrv);

                                int ct = 0;


                                // Moves to the first span.RVQdVd, if there is one, and clicks it
                                // through Actions; without one, the code still waits for the count
                                // to change.
                                if (ChromeDrv.FindElements(By.CssSelector("span.RVQdVd")).Count > 0)
                                {
                                    actions = new Actions(ChromeDrv);
                                    IWebElement linktoclick = ChromeDrv.FindElement(By.CssSelector("span.RVQdVd"));
                                    actions.MoveToElement(linktoclick).Click().Perform();
                                }

                                Thread.Sleep(3000);

                                int countresultsnew = ChromeDrv.FindElements(By.CssSelector("div.tF2Cxc")).Count;

                                if (type.Equals("youtube.com/"))
                                {
                                    countresultsnew = ChromeDrv.FindElements(By.CssSelector("div.MjjYud")).Count;
                                }
                                // The count is polled every second for 21 polls; if it never
                                // changes, the driver is quit and the run ends as done.
                                while (countresults == countresultsnew)
                                {
                                    Thread.Sleep(1000);
                                    Application.DoEvents();
                                    ct++;
                                    if (ct > 20)
                                    {
                                        ChromeDrv.Quit();
                                        MessageBox.Show(Program.LanguagesManager.WorkIsDone);
                                        return;
                                    }

                                    countresultsnew = ChromeDrv.FindElements(By.CssSelector("div.tF2Cxc")).Count;
                                    if (type.Equals("youtube.com/"))
                                    {
                                        countresultsnew = ChromeDrv.FindElements(By.CssSelector("div.MjjYud")).Count;
                                    }

                                }


                            }

                        }
                        else
                        {
                            // A page that still has no results after the wait ends paging.
                            break;
                        }

                    }






                    // The progress reset is sent to the form's thread, while the message box is
                    // shown from the worker thread.
                    _dgvResults.Invoke(new MethodInvoker(() => mainForm.tsProgress.Value = 0));
                    ChromeDrv.Quit();

                    MessageBox.Show(Program.LanguagesManager.WorkIsDone);
                }
                catch (Exception ex)
                {
                    // Exceptions that reach this point are only logged, and the driver is quit.
                    Log(ex.Message);

                    ChromeDrv?.Quit();
                }
            }
        }
        /// <summary>
        /// Appends one entry to log.txt, which is resolved against the process's current directory
        /// and created if needed; each call opens and closes the file.
        /// </summary>
        public static void Log(string logMessage)
        {
            using (StreamWriter w = File.AppendText("log.txt"))
            {
                w.Write("\r\nLog Entry : ");
                w.WriteLine($"{DateTime.Now.ToLongTimeString()} {DateTime.Now.ToLongDateString()}");
                w.WriteLine("  :");
                w.WriteLine($"  :{logMessage}");
                w.WriteLine("-------------------------------");
            }

        }

        /// <summary>
        /// Aborts the worker thread and joins it, so this waits until DoPosting has unwound, then
        /// quits the driver and tells the user. Any exception along the way is logged instead of
        /// shown, and then no stop message appears.
        /// </summary>
        public void StopFetching()
        {
            try
            {
                if (FetchingThread != null)
                {
                    FetchingThread.Abort();

                    FetchingThread.Join();


                }
                // If no driver was created, there is nothing to quit.
                ChromeDrv?.Quit();
                MessageBox.Show(Program.LanguagesManager.StoppedByUser);
            }
            catch (Exception ex)
            {
                Log(ex.Message);

            }
        }
    }
}
