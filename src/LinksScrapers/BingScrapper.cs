/*
 * Collects Bing search results that contain a phone number and adds each one as a row to the main
 * form's results grid. There are two paths. The static GetLinks reads results from a WinForms
 * WebBrowser on the UI thread. StartFetching runs DoPosting on a new thread that drives Chrome
 * through Selenium. Both paths take each result's heading, link and snippet, pull a '+'-prefixed
 * number out of heading plus snippet, and keep only items that have both a link and a number. They
 * then follow the next-page link until there is none; StopFetching aborts the worker thread and
 * quits Chrome.
 */
using Newtonsoft.Json;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace SocialMediaPhoneExtractor.LinksScrapers
{
    public class BingScrapper
    {
        /// <summary>
        /// Set by StartFetching before the worker starts, then used inside the delegates DoPosting
        /// marshals to the UI thread.
        /// </summary>
        MainForm mainForm;
        private DataGridView _dgvResults;
        private Thread FetchingThread;
        /// <summary>
        /// Shared by DoPosting, which creates and quits it, and StopFetching, which quits it; it
        /// stays null if driver creation failed.
        /// </summary>
        ChromeDriver ChromeDrv;
        /// <summary>
        /// First URL DoPosting opens; StartFetching assigns it before the thread starts.
        /// </summary>
        string qry = "";
        bool Emailfetch = false;
        /// <summary>
        /// Returns "" for null, otherwise removes every occurrence of "&amp;#x27".
        /// </summary>
        private static string ClearValue(string Value)
        {
            if (Value == null)
                return "";

            return Value.Replace("&#x27", "");
        }
        /// <summary>
        /// Runs on the UI thread and handles one results page per pass of the do loop.
        /// Application.DoEvents keeps the form responsive and lets Program.IsStopped change between
        /// items. hEl is non-null only when a next page was opened.
        /// </summary>
        public static void GetLinks(WebBrowser WB, MainForm mainForm)
        {
            HtmlElement hEl = null;
            do
            {
                var DataItems = new List<DataItem>();
                var hE = WebScraper.GetHTMLElementsCollectionByClass(WB, "li", "b_algo");

                foreach (var hElm in hE)
                {
                    var DataItem = new DataItem();
                    var hBnameE = WebScraper.GetHTMLElementsCollectionByTag(hElm, "h2");
                    if (hBnameE.Count > 0)
                    {
                        // Semicolons and commas become " -", so "Acme, Inc" becomes "Acme - Inc".
                        DataItem.BusinessName = hBnameE[0].InnerText.Replace(";", " -").Replace(",", " -");
                    }


                    var hLinkE = WebScraper.GetHTMLElementsCollectionByClass(hElm, "div", "b_attribution");

                    if (hLinkE.Count > 0)
                    {
                        // The address ends at the first space, before any breadcrumb after the host.
                        if (hLinkE[0].InnerText.IndexOf("http") > -1)
                        {
                            DataItem.DetailsLink = hLinkE[0].InnerText.Split(' ')[0].Replace("https","http");
                        }
                        else
                        {
                            DataItem.DetailsLink = "http://" + hLinkE[0].InnerText.Split(' ')[0];
                        }

                    }



                    var hAddrE = WebScraper.GetHTMLElementsCollectionByTag(hElm, "p");
                    if (hAddrE.Count > 0 && hAddrE[0].InnerText != null && hAddrE[0].InnerText != "")
                    {
                        // Order matters. ";" and "," first become "-", and then every "-" is
                        // dropped. "Tel: (012) 345-67" becomes "Tel: 012 34567", then "Tel: +012
                        // 34567". "++" collapses the case where the text already had "Tel: +".
                        DataItem.Address = hAddrE[0].InnerText.Replace(";", "-")
                            .Replace(",", "-")
                            .Replace("-", "")
                            .Replace("(", "")
                            .Replace(")", "")
                           .Replace(" ...", ".")
                           .Replace("Tel: ", "Tel: +")
                           .Replace("Tel.: ", "Tel.: +")
                           .Replace("call ", "call +")
                           .Replace("++", "+");

                   }
                   else
                   {
                        DataItem.Address = "";
                    }



                    // Matches '+' followed by 10 to 17 digits, spaces, dots, slashes or hyphens,
                    // and it needs more than 7 digits. "+44 20 7946 0000" has 12 digits and is
                    // stored with separators stripped, as "+442079460000".
                    Regex regex = new Regex(@"(?:\+)[0-9\s.\/-]{10,17}");
                    Match match = regex.Match(DataItem.BusinessName + DataItem.Address);
                    if (match.Success && match.Value.Count(char.IsDigit) > 7)
                    {
                        DataItem.Email = match.Value.Replace("/", "").Replace(" ", "").Replace(".", "").Replace("-", "");

                    }
                    // Only items with both a link and a number are kept. A link that is not a
                    // valid absolute URI makes new Uri throw, which leaves GetLinks.
                    if (DataItem.DetailsLink != null && DataItem.DetailsLink != "" && !string.IsNullOrEmpty(DataItem.Email))
                    {
                        DataItem.Category = new Uri(DataItem.DetailsLink).Host;
                        DataItems.Add(DataItem);


                        // Column order is number, name, address, link, host, Phone; UpdateTable
                        // relies on the link being at index 3.
                        mainForm.dgvResults.Rows.Add(new object[]
                        {
                    DataItem.Email,
                    DataItem.BusinessName,
                    DataItem.Address,
                    DataItem.DetailsLink,
                    DataItem.Category,
                    DataItem.Phone
                        });
                        mainForm.tssLabelListed.Text = string.Format("{0} items listed", mainForm.dgvResults.Rows.Count);
                        mainForm.tssLabelListed.Invalidate();

                    }

                    // The demo limit counts every row in the grid, including rows already there.
                    // break leaves the item loop, and the check below then shows the message and
                    // stops.
                    if (Program.IsDemoVersion && mainForm.dgvResults.Rows.Count >= 35)
                    {
                        break;
                    }

                    // A stop request returns at once, with no progress reset and no completion
                    // message.
                    if (!Program.IsStopped())
                        Application.DoEvents();
                    else
                        return;
                }
                mainForm.tsProgress.Value = 0;
                if (Program.IsDemoVersion && mainForm.dgvResults.Rows.Count >= 35)
                {
                    MessageBox.Show("Please purchase Full licence");
                    return;
                }
                // The next-page anchor is matched by its exact class string, trailing space
                // included.
                var hnextE = WebScraper.GetHTMLElementsCollectionByClass(WB, "a", "sb_pagN sb_pagN_bp b_widePag sb_bp ");
                if (hnextE.Count > 0)
                {
                    hEl = hnextE[0];
                    WB.Navigate(hEl.GetAttribute("href"));
                    // Waits first for the URL to change and then for the control to stop loading,
                    // polling each second. DoEvents lets the navigation events run meanwhile.
                    string PageURL = WB.Url.ToString();
                    while (WB.Url.ToString() == PageURL)
                    {
                        System.Threading.Thread.Sleep(1000);
                        Application.DoEvents();
                    }

                    while (WB.IsBusy)
                    {
                        System.Threading.Thread.Sleep(1000);
                        Application.DoEvents();
                    }
                }
                else
                {
                    hEl = null;
                }
            }
            while (hEl != null);
            mainForm.tsProgress.Value = 0;
            MessageBox.Show(Program.LanguagesManager.WorkIsDone);
        }

        /// <summary>
        /// Finds the first row whose link column equals Item.DetailsLink. The progress bar is set
        /// only below 100, and the cast truncates, so 42.9 shows 42.
        /// </summary>
        private static void UpdateTable(DataItem Item, MainForm mainForm, float ProgressValue)
        {
            for (var I = 0; I < mainForm.dgvResults.Rows.Count; I++)
            {
                if (mainForm.dgvResults.Rows[I].Cells[3].Value.ToString() == Item.DetailsLink)
                {
                    if (ProgressValue < 100)
                    {
                        mainForm.tsProgress.Value = (int)ProgressValue;
                    }
                    Application.DoEvents();
                    break;

                }
            }

        }

        /// <summary>
        /// Stores the arguments in fields for DoPosting and returns immediately. dgvResults is used
        /// only to marshal calls; rows go to mainForm.dgvResults.
        /// </summary>
        public void StartFetching(string qry, MainForm mainForm, DataGridView dgvResults, bool chkEmail)
        {

            this.qry = qry;
            this.mainForm = mainForm;
            _dgvResults = dgvResults;
            this.Emailfetch = chkEmail;
            FetchingThread = new Thread(new ThreadStart(DoPosting));
            FetchingThread.Start();


        }

        /// <summary>
        /// Runs on the worker thread. Grid and progress updates go through _dgvResults.Invoke,
        /// while message boxes are shown directly from this thread.
        /// </summary>
        public void DoPosting()
        {
            try
            {

                // If driver creation fails, the error is logged and shown, and the search ends.
                ChromeDriverService _ChromeService = ChromeDriverService.CreateDefaultService();
                _ChromeService.HideCommandPromptWindow = true;
                // The driver gets three minutes per command, and page loads are limited to 30
                // seconds.
                ChromeDrv = new ChromeDriver(_ChromeService, new ChromeOptions(), TimeSpan.FromMinutes(3));
                ChromeDrv.Manage().Timeouts().PageLoad = TimeSpan.FromSeconds(30);
            }
            catch (Exception e)
            {
                Log(e.Message);
                MessageBox.Show(e.Message);
                return;
            }

            try
            {
                ChromeDrv.Navigate().GoToUrl(qry);

                while (true)
                {
                    // Polls every 3 seconds, up to about 21 seconds, until at least one result is
                    // present. A page without any then ends paging below.
                    int waits = 0;
                    while (ChromeDrv.FindElements(By.XPath("//li[contains(@class, 'b_algo')]")).Count <= 0 && waits++ < 7)
                    {

                        Thread.Sleep(3000);
                    }
                    var DataItems = new List<DataItem>();

                    ReadOnlyCollection<IWebElement> hE = ChromeDrv.FindElements(By.XPath("//li[contains(@class, 'b_algo')]"));


                    if (hE.Count > 0)
                    {
                        Log("Result" + hE.Count);
                        for (int i = 0; i < hE.Count; i++)
                        {
                            var DataItem = new DataItem();

                            // The link is the href of the heading's first descendant element. If
                            // the heading has none, FindElement throws, and the outer catch ends
                            // the whole search.
                            IWebElement hBnameE = hE[i].FindElements(By.TagName("h2")).FirstOrDefault();
                            if(hBnameE != null)
                            {
                                DataItem.BusinessName= hBnameE.Text;
                               DataItem.DetailsLink = hBnameE.FindElement(By.XPath(".//*")).GetAttribute("href");
                            }
                            if(!string.IsNullOrEmpty(DataItem.DetailsLink))
                            {
                                DataItem.Category = new Uri(DataItem.DetailsLink).Host;
                            }

                            var hAddrE = hE[i].FindElements(By.TagName("p"));
                            if (hAddrE.Count > 0)
                            {
                                // Unlike GetLinks, hyphens are kept here, so the regex can still
                                // span them.
                                DataItem.Address = hAddrE[0].Text.Replace(";", "-").Replace(",", "-");

                            }

                         
                            
                            Regex regex = new Regex(@"(?:\+)[0-9\s.\/-]{10,17}");
                            Match match = regex.Match(DataItem.BusinessName + DataItem.Address);
                            if (match.Success && match.Value.Count(char.IsDigit) > 7)
                            {
                                DataItem.Email = match.Value.Replace("/", "").Replace(" ", "").Replace(".", "").Replace("-", "");

                            }
                           
                            // Duplicates are checked only against DataItems, which is new for each
                            // page, so a number seen on two pages is added twice.
                            if (DataItem.DetailsLink != null && DataItem.DetailsLink != "" && !string.IsNullOrEmpty(DataItem.Email) && !CheckDuplicate(DataItems, DataItem.Email))
                            {
                                DataItems.Add(DataItem);
                               
                                // Invoke blocks until the UI thread has added the row. DataItem is
                                // declared inside the loop, so each delegate captures its own
                                // item.
                                _dgvResults.Invoke(new MethodInvoker(delegate ()
                                {


                                    mainForm.dgvResults.Rows.Add(new object[]
                                    {
                        DataItem.Email,
                        DataItem.BusinessName,
                        DataItem.Address,
                        DataItem.DetailsLink,
                        DataItem.Category,
                        DataItem.Phone
                                    });
                                    
                                      // The row count is followed by the localized "listed" text.
                                      mainForm.tssLabelListed.Text = string.Format("{0} "+ Program.LanguagesManager.listed, mainForm.dgvResults.Rows.Count);
                                      mainForm.tssLabelListed.Invalidate();
                                  })); }
                        }


                        if (ChromeDrv.FindElements(By.CssSelector("a[class = 'sb_pagN sb_pagN_bp b_widePag sb_bp ']")).Count > 0)
                        {
                            System.Threading.Thread.Sleep(1000);
                            // Waits 1 second, reads the next href, and navigates. After 3 more
                            // seconds it polls every 3 seconds until the URL differs from the old
                            // page.
                            string PageURL = ChromeDrv.Url;
                            string nextPageUrl = ChromeDrv.FindElements(By.CssSelector("a[class = 'sb_pagN sb_pagN_bp b_widePag sb_bp ']"))[0].GetAttribute("href");
                            ChromeDrv.Navigate().GoToUrl(nextPageUrl);

                            System.Threading.Thread.Sleep(3000);

                            while (ChromeDrv.Url == PageURL)
                            {

                                    System.Threading.Thread.Sleep(3000);
                                    Application.DoEvents();
                                

                            }
                        }
                        else
                        {
                            // On the last page this resets progress, quits Chrome and reports
                            // completion, returning before the code after the loop.
                            _dgvResults.Invoke(new MethodInvoker(() => mainForm.tsProgress.Value = 0));
                            ChromeDrv.Quit();
                            MessageBox.Show(Program.LanguagesManager.WorkIsDone);
                            return;
                        }
                    }
                    else
                    {
                        // A page with no results after the wait ends paging and falls through to
                        // the same completion steps.
                        break;
                    }



                }

                _dgvResults.Invoke(new MethodInvoker(() => mainForm.tsProgress.Value = 0));
                ChromeDrv.Quit();
                MessageBox.Show(Program.LanguagesManager.WorkIsDone);
            }
            catch (Exception ex)
            {
                // Scraping errors are logged and Chrome is closed, and no message is shown.
                Log(ex.Message);
                ChromeDrv?.Quit();
            }
        }

        /// <summary>
        /// Scans linearly with ordinal string equality and stops at the first match.
        /// </summary>
        private static bool CheckDuplicate(List<DataItem> dataItems, string Email)
        {
            bool isExists = false;
            for (int i = 0; i < dataItems.Count; i++)
            {
                if (dataItems[i].Email == Email)
                {
                    isExists = true;
                    break;
                }
            }

            return isExists;
        }

        /// <summary>
        /// Appends to log.txt in the working directory, creating the file if needed. Each entry
        /// writes a header with time and date, the message, and a dashed separator.
        /// </summary>
        public static void Log(string logMessage)
        {
            using (System.IO.StreamWriter w = System.IO.File.AppendText("log.txt"))
            {
                w.Write("\r\nLog Entry : ");
                w.WriteLine($"{DateTime.Now.ToLongTimeString()} {DateTime.Now.ToLongDateString()}");
                w.WriteLine("  :");
                w.WriteLine($"  :{logMessage}");
                w.WriteLine("-------------------------------");
            }
        }

        /// <summary>
        /// Any exception here is logged, so calling this before StartFetching shows nothing.
        /// </summary>
        public void StopFetching()
        {
            try
            {
                // Join waits for the aborted thread to finish before Chrome is quit, so both
                // threads do not use the driver at once.
                FetchingThread.Abort();
                FetchingThread.Join();
                ChromeDrv?.Quit();
                MessageBox.Show(Program.LanguagesManager.StoppedByUser);

            }
            catch (Exception e)
            {
                Log(e.Message);
            }
        }
    }
}
