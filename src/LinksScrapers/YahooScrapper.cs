/*
 * Scrapes search-result pages for entries whose title or snippet holds a plus-prefixed, phone-like
 * number, and adds each such entry as a row in the main form's results grid. There are two paths.
 * The static GetLinks walks a WinForms WebBrowser page by page on the calling thread, pumping
 * messages with Application.DoEvents. StartFetching stores the query URL, form and grid in fields
 * and starts a worker thread that runs DoPosting against a ChromeDriver. Both paths pull the
 * number out with the same regex, write it into the Email column and follow the next-page link
 * until none remains. StopFetching ends the worker and quits the driver, so StartFetching must
 * have created the thread first.
 */
using mshtml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using OpenQA.Selenium;
using System.Threading;
using System.Text.RegularExpressions;
using System.Net.Http;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using SocialMediaPhoneExtractor;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Remote;
using OpenQA.Selenium.Chrome;
using System.IO;

namespace SocialMediaPhoneExtractor.LinksScrapers
{
    /// <summary>
    /// The instance fields are set by StartFetching before the worker starts, and DoPosting and
    /// StopFetching read them afterwards; the static members need no instance.
    /// </summary>
    public class YahooScrapper
    {
        /// <summary>
        /// Holds the full URL that DoPosting opens first, not just search terms.
        /// </summary>
        private string qry = "";
        private MainForm mainForm;
        private DataGridView _dgvResults;
        Thread FetchingThread;
        bool Emailfetch = false;
        private ChromeDriver ChromeDrv;

        /// <summary>
        /// Runs on the caller's thread against the page already loaded in WB, appending rows as it
        /// goes and moving to the next page until no "next" link exists. It returns early, with no
        /// completion message, when Program.IsStopped reports true or the demo limit is reached.
        /// </summary>
        public static void GetLinks(WebBrowser WB, MainForm mainForm)
        {
            {
                HtmlElement btnNext = null;
                do
                {
                    List<DataItem> Items = new List<DataItem>();
                    List<HtmlElement> Divs = WebScraper.GetHTMLElementsCollectionByClass(WB, "div", "dd algo algo-sr");
                    foreach (HtmlElement div in Divs)
                    {
                        DataItem Item = new DataItem();

                        List<HtmlElement> HsTitles = WebScraper.GetHTMLElementsCollectionByClass(div, "h3", "title ov-h w-100p");
                        if (HsTitles.Count > 0)
                        {
                            Item.BusinessName = HsTitles[0].InnerText.Replace(";", " -").Replace(",", " -");
                            Item.DetailsLink = HsTitles[0].Children[0].GetAttribute("href");
                        }
                        List<HtmlElement> divTexts = WebScraper.GetHTMLElementsCollectionByClass(div, "div", "compText aAbs");
                        if (divTexts.Count > 0)
                        {
                            // Hyphens, including those made from semicolons and commas, are then
                            // removed, and a plus is inserted after "Tel: ", "Tel.: " or "call "
                            // so the regex can match. For example, "Tel: +44 (20) 1234-5678"
                            // becomes "Tel: ++44 20 12345678", and the final "++" replacement
                            // leaves "Tel: +44 20 12345678".
                            Item.Address = divTexts[0].InnerText.Replace(";", "-").Replace(",", "-").Replace("-", "").Replace("(", "").Replace(")", "").Replace(" ...", ".").Replace("Tel: ", "Tel: +").Replace("Tel.: ", "Tel.: +").Replace("call ", "call +").Replace("++", "+");
                        }
                        else
                        { Item.Address = ""; }

                        // Matches a plus followed by 10 to 17 digits, spaces, dots, slashes or
                        // hyphens. Continuing the example, it matches "+44 20 12345678", which has
                        // 12 digits, so "+442012345678" is stored.
                        Match match = new Regex(@"(?:\+)[0-9\s.\/-]{10,17}").Match(Item.BusinessName + Item.Address);
                        if (match.Success)
                        {
                            if (match.Value.Count(char.IsDigit) > 7)
                            {
                                Item.Email = match.Value.Replace("/", "").Replace(" ", "").Replace(".", "").Replace("-", "");
                            }
                        }

                        // An entry is listed only if it has a link and a number was extracted.
                        // This path does not check for duplicates.
                        if (Item.DetailsLink != null && (Item.DetailsLink != "") && !string.IsNullOrEmpty(Item.Email))
                        {
                            Item.Category = new Uri(Item.DetailsLink).Host;
                            Items.Add(Item);
                            mainForm.dgvResults.Rows.Add(new[]
                            {
                                 Item.Email,Item.BusinessName, Item.Address,Item.DetailsLink,Item.Category,Item.Phone
                            });
                            mainForm.tssLabelListed.Text = $"{ mainForm.dgvResults.Rows.Count} items listed";
                            mainForm.tssLabelListed.Invalidate();
                        }

                        if (Program.IsDemoVersion)
                        {

                            // The break leaves only the foreach; the check after the loop then
                            // shows the licence message and ends the run.
                            if (mainForm.dgvResults.Rows.Count >= 35)
                            { break; }

                        }

                        if (Program.IsStopped())
                        { return; }
                        // Lets the form repaint and process a stop request between results, since
                        // this loop blocks the UI thread.
                        Application.DoEvents();
                    } 
                    mainForm.tsProgress.Value = 0;

                    if (Program.IsDemoVersion && mainForm.dgvResults.Rows.Count >= 35)
                    {
                        MessageBox.Show("Please purchase Full licence");
                        return;
                    }

                    List<HtmlElement> NextBtns = WebScraper.GetHTMLElementsCollectionByClass(WB, "a", "next");
                    if (NextBtns.Count > 0)
                    {
                        btnNext = NextBtns[0];
                        // Navigation is asynchronous, so the code first waits for the URL to
                        // change and then for the control to stop being busy before the next pass
                        // reads the page.
                        WB.Navigate(btnNext.GetAttribute("href"));
                        string URL = WB.Url.ToString();

                        while (WB.Url.ToString() == URL)
                        {
                            Thread.Sleep(1000);
                            Application.DoEvents();
                        }
                        while (WB.IsBusy)
                        {
                            Thread.Sleep(1000);
                            Application.DoEvents();
                        }
                    }
                    else
                    {
                        btnNext = null;
                    }
                }
                while (btnNext != null);
                mainForm.tsProgress.Value = 0;
                MessageBox.Show(Program.LanguagesManager.WorkIsDone);
            }
        }
        /// <summary>
        /// Finds the first row whose column 3 (the link column, in the order rows are added above)
        /// equals Item.DetailsLink and moves the progress bar to ProgressValue if it is below 100.
        /// Nothing happens when no row matches.
        /// </summary>
        private static void UpdateTable(DataItem Item, MainForm mainForm, float ProgressValue)
        {
            for (int rowNum = 0; rowNum < mainForm.dgvResults.Rows.Count; rowNum++)
            {
                if (mainForm.dgvResults.Rows[rowNum].Cells[3].Value.ToString() == Item.DetailsLink)
                {
                    if (ProgressValue < 100)
                    { mainForm.tsProgress.Value = (int)ProgressValue; }
                    Application.DoEvents();
                    return;
                }

            }
        }
        /// <summary>
        /// Returns "" for null; otherwise it removes every "&amp;#x27" fragment and keeps any
        /// character after it, such as a trailing semicolon.
        /// </summary>
        private static string ClearValue(string Value)
        {
            if (Value == null)
            {
                return "";
            }

            return Value.Replace("&#x27", "");
        }

        /// <summary>
        /// Each call replaces the stored thread reference, so StopFetching only reaches the most
        /// recently started worker.
        /// </summary>
        public void StartFetching(string qry,MainForm mainForm, DataGridView dgvResults, bool chkEmail)
        {
            this.qry = qry;
            this.mainForm = mainForm;
            _dgvResults = dgvResults;
            Emailfetch = chkEmail;
            this.FetchingThread = new Thread(new ThreadStart(this.DoPosting));
            this.FetchingThread.Start();
        }
       
        public void DoPosting()
        {
            try
            {
                var defaultService = ChromeDriverService.CreateDefaultService();
                defaultService.HideCommandPromptWindow = true; // Hide command prompt window
                // The third argument is the command timeout for each driver call. PageLoad then
                // limits how long GoToUrl and clicks wait for a page.
                ChromeDrv = new ChromeDriver(defaultService, new ChromeOptions(), TimeSpan.FromMinutes(3));
                this.ChromeDrv.Manage().Timeouts().PageLoad = TimeSpan.FromSeconds(30);
            }
            catch (Exception e)
            {
                // The error is shown and the search ends, since there is no browser to drive.
                Log(e.Message);
                MessageBox.Show(e.Message);
                return;
            }

            try
            {
                ChromeDrv.Navigate().GoToUrl(qry);
                // The loop ends by break when no result blocks appear after the wait, or by return
                // when no next link exists. Both exits reset the progress bar, quit the driver and
                // report completion.
                while (true)
             {
                    #region Wait
                    // Polls every 3 seconds, up to about 21 seconds, until result blocks exist. The
                    // first page and each page after Next both pass through this wait.
                    int waits = 0;
                    while ((ChromeDrv.FindElements(By.XPath("//div[contains(@class, 'dd algo algo-sr')]")).Count <= 0) && waits++ < 7)//web body for search results
                    {
                        System.Threading.Thread.Sleep(3000);
                    }
                    #endregion
                    List<DataItem> Items = new List<DataItem>();
                    
                    ReadOnlyCollection<IWebElement> ResultElements = ChromeDrv.FindElements(By.XPath("//div[contains(@class, 'dd algo algo-sr')]")); // main body of web resuts of rows
                    if (ResultElements.Count <= 0)
                    { break; }

                        Log("Result" + ResultElements.Count);
                        for (int i = 0; i < ResultElements.Count; i++)
                        {
                        DataItem dataItem = new DataItem();
                        // The title is searched at any depth inside the result block, and its href
                        // is taken from the first element nested in it.
                        IWebElement title = ResultElements[i].FindElements(By.XPath(".//h3[contains(@class, 'title')]")).FirstOrDefault();
                        if (title != null)
                        {
                            dataItem.BusinessName = title.Text;
                            dataItem.DetailsLink = title.FindElement(By.XPath(".//*")).GetAttribute("href");
                        }
                        if(!string.IsNullOrEmpty(dataItem.DetailsLink))
                        {
                            dataItem.Category=new Uri( dataItem.DetailsLink).Host;
                        }
                        // This XPath has no leading ".//", so it matches only divs that are direct
                        // children of the result block.
                        ReadOnlyCollection<IWebElement> snippets = ResultElements[i].FindElements(By.XPath("div[contains(@class, 'compText aAbs')]"));
                        if (snippets.Count > 0)
                        { 
                            // Unlike GetLinks, no hyphens are removed and no plus is inserted, so
                            // only numbers already written with "+" can match below.
                            dataItem.Address = snippets[0].Text.Replace(";", "-").Replace(",", "-"); 
                       
                        }

                        Match match = new Regex(@"(?:\+)[0-9\s.\/-]{10,17}").Match(dataItem.BusinessName + dataItem.Address);
                        if (match.Success)
                        {
                            if (match.Value.Count(char.IsDigit) > 7)
                            {
                                dataItem.Email = match.Value.Replace("/", "").Replace(" ", "").Replace(".", "").Replace("-", "");
                            }
                        }

                        // Items is recreated for every page, so CheckDuplicate rejects only
                        // repeats within the current page.
                        if (dataItem.DetailsLink != null && (dataItem.DetailsLink != "") &&  !string.IsNullOrEmpty(dataItem.Email) && !CheckDuplicate(Items, dataItem.Email))
                        {
                            Items.Add(dataItem);
                            // DoPosting runs on the worker thread, so grid and status-label
                            // changes go through Invoke to run on the thread that owns the grid.
                            _dgvResults.Invoke((MethodInvoker)delegate
                            {
                                mainForm.dgvResults.Rows.Add(new[]
                                {
                                 dataItem.Email,dataItem.BusinessName,dataItem.Address,dataItem.DetailsLink,dataItem.Category,dataItem.Phone
                            });
                                mainForm.tssLabelListed.Text = $"{ mainForm.dgvResults.Rows.Count} "+Program.LanguagesManager.listed;
                                mainForm.tssLabelListed.Invalidate();
                            });
                            
                        }


                    }
                        if (ChromeDrv.FindElements(By.CssSelector("a.next")).Count > 0) //if active NEXT button for pagination of yahoo
                        {
                            string URL = ChromeDrv.Url;                           
                            ChromeDrv.FindElement(By.CssSelector("a.next")).Click();
                            // After the click, the loop polls every 3 seconds until the URL
                            // differs. The wait region at the top of the loop then waits for the
                            // new page's results.
                            System.Threading.Thread.Sleep(3000);
                            while (ChromeDrv.Url == URL)
                            {
                                System.Threading.Thread.Sleep(3000);
                                Application.DoEvents();
                            }    
                        }
                    else
                        {
                            _dgvResults.Invoke((MethodInvoker)delegate { mainForm.tsProgress.Value = 0; });
                            ChromeDrv.Quit();
                            MessageBox.Show(Program.LanguagesManager.WorkIsDone);
                            return;
                        }

                    }
                    
                   
                    
            
                _dgvResults.Invoke((MethodInvoker)delegate { mainForm.tsProgress.Value = 0; });
                ChromeDrv.Quit();
                MessageBox.Show(Program.LanguagesManager.WorkIsDone);

            }
            catch (Exception e)
            {
                Log(e.Message);
                ChromeDrv?.Quit();
                return;
            }

        }
        /// <summary>
        /// Scans the list in order and returns true at the first entry whose Email equals the given
        /// value; an empty list yields false.
        /// </summary>
        private static bool CheckDuplicate(List<DataItem> dataItems, string Email)
        {
            bool Result = false;
            for (int i = 0; i < dataItems.Count; i++)
            {
                if (dataItems[i].Email == Email)
                { Result = true; break; }
            }
            return Result;
        }
        /// <summary>
        /// Appends to log.txt in the process's current directory, creating the file if it is
        /// absent. Each entry writes a header with the local time and date, the message and a
        /// dashed separator line.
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
        /// Any exception raised while stopping is logged, so the message box appears only if
        /// every earlier step succeeds.
        /// </summary>
        public void StopFetching()
        {
            try
            {
                // If StartFetching was never called, FetchingThread is null here, and the
                // resulting exception goes to the catch.
                FetchingThread.Abort();
                // Join blocks the caller until the worker has ended, so the driver is quit only
                // after DoPosting has stopped using it.
                FetchingThread.Join();
                this.ChromeDrv?.Quit();
                MessageBox.Show(Program.LanguagesManager.StoppedByUser);
            }
            catch (Exception e)
            {
                Log(e.Message);
            }
        }

    }
}
