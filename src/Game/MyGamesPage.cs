/*
 * Runs the My Games screen: it builds a table of in-app products from a GInAppProducts collection,
 * filtered to either owned items or purchasable ones, and reacts to button clicks, table
 * selections, message-box answers, web-view navigation and store callbacks. A typical path runs
 * from selecting an unowned row, to the web view showing its details page, to a loaded URL
 * carrying "?inapp=" that starts Purchase, then PurchaseComplete, DownloadProduct with its
 * progress overlay, and finally ProductDownloadComplete, which refreshes the single row. The
 * handlers share m_products, m_showAvailable, m_myGamesState and the open message-box handles.
 * InitProducts must run before the window is displayed, because every list operation reads
 * m_products and m_pGame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GSystem;
using Android.Content;

namespace Game
{
    public class MyGamesPage : IGControlManager, IGButtonAdvise, IGControlAdvise, IGInAppProductsAdvise, IGMessageAdvise, IGWebViewAdvise, IGTableAdvise
    {
        /// <summary>
        /// Passed with k_Market to the GInAppProducts constructor in InitProducts.
        /// </summary>
        private const string k_MarketLocation = "common";
        /// <summary>
        /// Read only when InitProducts constructs m_products, so a change made after that has no
        /// effect on the existing collection.
        /// </summary>
        public static string k_Market = "google";
        private string m_zooDescription;
        private string m_zooName;
        /// <summary>
        /// Cleared while a delete confirmation is pending, so that an item selection raised by the
        /// same tap on a row's delete button is ignored; ItemSelectedMyGames and the delete message
        /// handler set it back to true.
        /// </summary>
        private bool m_selectGame = true;

        private Game m_pGame;
        /// <summary>
        /// Content-type mask; UpdateProducts always ORs 64 into it before passing it on.
        /// </summary>
        private int m_types;
        private string m_pIcon;
        private string m_pEmail;
        /// <summary>
        /// True shows the available tab (unowned products that can be bought), false shows the
        /// owned tab.
        /// </summary>
        private bool m_showAvailable;
        private MyGamesState m_myGamesState;
        /// <summary>
        /// Handle of the open "Updating" box, or null when none is shown; UpdateProductsComplete
        /// closes it.
        /// </summary>
        private GQuery m_pRefreshMessage;
        /// <summary>
        /// Handle of the download progress box, or null; progress text goes here and
        /// DismissDownloadOverlay closes it.
        /// </summary>
        private GQuery m_pDownloadOverlay;
        private GInAppProducts m_products;
        /// <summary>
        /// Starts at the enum's zero value and is cycled by MyGamesSort; LoadProductList applies it
        /// before each rebuild.
        /// </summary>
        private GInAppProducts.CompareType m_myGamesCompare;

        /// <summary>
        /// Values after Back count up, so MyGames through WebView are 5001 to 5004. DeleteGame
        /// equals GameListItem.Delete, so a delete button's low 16 bits dispatch to it in
        /// OnClicked.
        /// </summary>
        public enum Id
        {
            Back = 5000,
            MyGames,
            AllGames,
            List,
            WebView,
            Name = 5022,
            Description = 5020,
            Icon = 5021,
            Progress = 5023,
            Refresh = 5005,
            DeleteGame = 5104,
            Sort = 5006
        };
        /// <summary>
        /// Details shows the web view; Download hides both the list and the web view and leaves the
        /// tab buttons visible but disabled.
        /// </summary>
        private enum MyGamesState
        {
            List = 0,
            Details,
            Download
        };
        /// <summary>
        /// Control ids inside the "GameListItem" row template that SetGameItem fills in.
        /// </summary>
        private enum GameListItem
        {
            Description = 5100,
            Icon = 5101,
            Name = 5102,
            Delete = 5104
        };
        /// <summary>
        /// Used as the message-box id in QueryMessage and Query calls, and dispatched on in
        /// ButtonClicked.
        /// </summary>
        private enum MessageId
        {
            CancelDownload,
            DeleteGame,
            RefreshMsg
        };

        public GButton m_Back;
        public GButton m_MyGames;
        public GButton m_AllGames;
        public GTable m_List;
        public GWebView m_WebView;
        public GButton m_Refresh;
        public GButton m_Sort;

        /// <summary>
        /// The "as" casts leave a field null when its control is missing or of another type;
        /// SetMyGamesState guards only on m_List.
        /// </summary>
        public void Connect(GWindow pWindow)
        {
            m_Back = pWindow.FindControl((int)Id.Back) as GButton;
            m_MyGames = pWindow.FindControl((int)Id.MyGames) as GButton;
            m_AllGames = pWindow.FindControl((int)Id.AllGames) as GButton;
            m_Refresh = pWindow.FindControl((int)Id.Refresh) as GButton;
            m_Sort = pWindow.FindControl((int)Id.Sort) as GButton;
            m_List = pWindow.FindControl((int)Id.List) as GTable;
            m_WebView = pWindow.FindControl((int)Id.WebView) as GWebView;
        }
        // called when we start
        private void AddZooProduct()
        {
            // The product with a null id stands for the base game; it is added only when the
            // loaded product file does not already contain it.
            GInAppProduct pZoo = m_products.FindProduct(null);
            if (pZoo == null)
            {
                pZoo = new GInAppProduct(m_zooDescription, null, m_zooName);
                m_products.Add(pZoo);
            }
        }

        // called when the active version should be set
        private void SetGameData(string productId)
        {
            // The current version is set before logging; a null id selects the base game and is
            // not logged.
            m_pGame.SetCurrentVersion(productId);
            if (productId != null)
            {
                m_products.LogProduct(productId,
                 m_pGame.GetCurrentUser(), m_pGame.GetEmail());
            }
            m_pGame.SetVersionData(productId);
        }
        /// <summary>
        /// updates products list
        /// </summary>
        /// <param name="updatePurchases">true if we want to update the purchases list</param>
        /// <param name="pEmail">The user's email - (only used if updatePurchases is true)</param>
        public void UpdateProducts(bool updatePurchases, string pEmail)
        {
            // Bit 64 is always included, whatever types were passed to InitProducts.
            m_products.UpdateProducts(updatePurchases, 64 | m_types, pEmail);
        }
        /// <summary>
        /// Initializes the my games object
        /// </summary>
        /// <param name="pGame">The main game object</param>
        /// <param name="type">The package type of this product</param>
        /// <param name="zooDescription">The description of the user's zoo</param>
        /// <param name="zooName">The codename for this game (e.g. product_gonzo)</param>
        /// <param name="pEmail">The user's email</param>
        /// <param name="pIcon">The current game icon - used as a backup if the product did not have its own icon</param>
        /// <param name="types">The game content types</param>
        /// <param name="updateProducts">true if we want to update the products list</param>
        public void InitProducts(Game pGame, string type, string zooDescription, string zooName, string pEmail, string pIcon, int types, bool updateProducts)
        {
            m_pGame = pGame;
            m_types = types;
            m_pIcon = pIcon;
            m_pEmail = pEmail;
            m_zooDescription = zooDescription;
            m_zooName = zooName;

            // Order matters: the saved list is loaded first, the base entry is added if absent,
            // then a refresh is requested, and only then is the stored current version applied
            // through SetGameData.
            m_products = new GInAppProducts(k_Market, k_MarketLocation, type, this);
            m_products.Load("%data%/InAppProducts");
            AddZooProduct();
            UpdateProducts(updateProducts, pEmail);

            string currentProductId = m_pGame.GetCurrentVersion();
            SetGameData(currentProductId);
        }

        /// <summary>
        /// The whole body is skipped when the list control was not connected, and in that case
        /// m_myGamesState is not updated either. In List state everything shows and the tabs are
        /// enabled; in Details only the web view and Back remain.
        /// </summary>
        private void SetMyGamesState(MyGamesState state)
        {
            if (m_List != null)
            {
                m_List.Show(state == MyGamesState.List);
                m_WebView.Show(state == MyGamesState.Details);
                m_Refresh.Show(state != MyGamesState.Details);
                m_MyGames.Show(state != MyGamesState.Details);
                m_AllGames.Show(state != MyGamesState.Details);
                m_Sort.Show(state != MyGamesState.Details);

                m_Refresh.Enable(state == MyGamesState.List);
                m_MyGames.Enable(state == MyGamesState.List);
                m_AllGames.Enable(state == MyGamesState.List);
                m_myGamesState = state;
            }
        }
        /// <summary>
        /// Returns null when the template fails to load, and AddGameItem then skips the row.
        /// </summary>
        private GWindow CreateTableCell(string pTemplate)
        {
            GWindow pWindow = new GWindow(GWindowType.TableCell);
            if (pWindow.LoadTemplate(pTemplate, null) == GResult.Ok)
            {
                return pWindow;
            }
            return null;
        }
        /// <summary>
        /// The row label is chosen by priority: denied, then current, then not owned, then
        /// downloaded, then needing download. For unowned items, flags carries the product's
        /// m_cost, and a negative value marks a sale. For example, cost text "0.99" with flags 0
        /// gives "Name - 0.99", while flags -1 gives "Name - On Sale: 0.99". The downloaded
        /// argument is 1 or 0 for store items and -1 for entries with no store id.
        /// </summary>
        private void SetGameItem(GWindow pWindow, string pName, string pDescription, string pIcon, int downloaded, int status, string cost, bool current, int idx, int flags = 1)
        {
            GLabel pIconView;
            GButton pDeleteButton;
            string pText;

            if (GInAppProduct.IsStatusDenied(status))
            {
                pText = string.Format("{0} - Contact us at support@vendor.example", pName);
            }
            else if (current)
            {
                pText = string.Format("{0} - Now Playing...", pName);
            }
            else if (!GInAppProduct.IsStatusOwned(status))
            {
                if (flags >= 0)
                {
                    if (cost != null && cost.Length > 0)
                    {
                        pText = string.Format("{0} - {1}", pName, cost);
                    }
                    else
                    {
                        pText = pName;
                    }
                }
                else
                {
                   pText = string.Format("{0} - On Sale: {1}", pName, cost);
                }
            }
            else if (downloaded != 0)
            {
                pText = string.Format("{0} - Play Now!", pName);
            }
            else
            {
                pText = string.Format("{0} - Download", pName);
            }
            if ((pIconView = pWindow.FindControl((int)GameListItem.Name) as GLabel) != null)
            {
                pIconView.SetText(pText);
            }
            if ((pIconView = pWindow.FindControl((int)GameListItem.Description) as GLabel) != null)
            {
                pIconView.SetText(pDescription);
            }
            // A null icon leaves the template's own image in place.
            if (pIcon != null)
            {
                if ((pIconView = pWindow.FindControl((int)GameListItem.Icon) as GLabel) != null)
                {
                    pIconView.SetBgImageFromFile(pIcon, true);
                }
            }
            if ((pDeleteButton = pWindow.FindControl((int)GameListItem.Delete) as GButton) != null)
            {
                int pId = pDeleteButton.GetId();
                // Packs the product index into the upper 16 bits and keeps the template's id in
                // the low 16. For example, idx 3 gives (3<<16)|5104 = 201712; OnClicked masks back
                // to 5104 and MyGamesAskDeleteItem shifts to recover 3. Masking pId first keeps a
                // reused row from stacking indices.
                pDeleteButton.SetId((pId & 0x0ffff) | (idx << 16));
                pDeleteButton.SetAdvise(this);
                // Hidden for the current version and for entries without a store id (downloaded
                // -1).
                pDeleteButton.Show(downloaded > 0 && !current);
            }
        }
        private GResult AddGameItem(GTable pTable, string pTemplate, string pName, string pDescription, string pIcon, int downloaded, int status, string cost, bool current, int idx, int flags)
        {
            GResult result = GResult.Fail;
            GWindow pWindow = CreateTableCell(pTemplate);
            if (pWindow != null)
            {
                // The row keeps its product's index because filtering means table rows do not line
                // up with product indices.
                pWindow.m_property = idx;
                SetGameItem(pWindow, pName, pDescription, pIcon, downloaded, status, cost, current, idx, flags);
                result = pTable.AddItem(pWindow);
            }
            return result;
        }
        /// <summary>
        /// loads the products list
        /// </summary>
        private void LoadProductList()
        {
            // Rebuilds only while the My Games window is active; otherwise store callbacks that
            // call this do nothing.
            if (m_pGame.m_activeWindowId == WindowId.MyGames)
            {
                if (m_List != null)
                {
                    m_List.Reset();

                    GInAppProducts.SetCompareType(m_myGamesCompare, m_pGame.GetCurrentVersion());
                    // Sorting reorders m_products, so the indices stored in rows and in
                    // m_delGameIdx stay valid only until the next rebuild.
                    m_products.Sort(GInAppProducts.Compare);

                    for (int i = 0; i < m_products.Count; i++)
                    {
                        GInAppProduct pProduct = m_products[i];
                        bool show;
                        if (m_showAvailable)
                        {
                            // Available means unowned and either free (cost 0) or carrying a store
                            // price.
                            show = (pProduct.m_cost == 0 || pProduct.m_localizedPrice != null) && !pProduct.IsOwned();
                        }
                        else
                        {
                            show = pProduct.IsOwned();
                        }
                        if (show)
                        {
                            String iconPath;
                            int downloaded;
                            // An empty store id marks a non-store entry, such as the base game or
                            // a navigation entry; it uses the app's own icon.
                            if (pProduct.m_pStoreId.Length == 0)
                            {
                                iconPath = m_pIcon;
                                downloaded = -1;    // do not show delete button
                            }
                            else
                            {
                                iconPath = m_products.GetIconPath(pProduct);
                                downloaded = pProduct.m_downloaded ? 1 : 0;
                            }
                            AddGameItem(m_List, "GameListItem", pProduct.m_pName, pProduct.m_pDescription,
                                            iconPath, downloaded, pProduct.m_status, pProduct.m_localizedPrice,
                                            m_pGame.IsCurrentVersion(pProduct.m_pProductId), i, pProduct.m_cost);
                        }
                    }
                    // Highlights the tab that matches the current filter.
                    m_MyGames.Selected(!m_showAvailable);
                    m_AllGames.Selected(m_showAvailable);
                }

                // The warning appears after the list is built, and only on the available tab.
                if (m_showAvailable && !GInet.IsConnected())
                {
                    m_pGame.QueryMessage("My Games", "You are not connected to the internet", -1, null, "OK", null);
                }
            }
        }
        /*
         * DisplayMyGamesWindow
         *
         * Description: Displays the My Games window
         *
         * Parameters:
         *  template - the control metafile to use.
         *  available - true to display the available games tab, false to display My Games
         *
         * Return value: GResult.Ok if the window was successfully activated, GResult.Fail otherwise
         */
        public GResult DisplayMyGamesWindow(string template, bool available = false)
        {
            GResult rc;

            m_showAvailable = available;
            // On success the screen returns to list state with a fresh list, selection re-enabled
            // and focus on the table.
            if ((rc = m_pGame.ActivateWindow(this, template, WindowId.MyGames, false, this)) == GResult.Ok)
            {
                SetMyGamesState(MyGamesState.List);
                LoadProductList();
                m_selectGame = true;
                m_List.SetFocus();
            }
            return rc;
        }
        /// <summary>
        /// Details returns to the list; List and any other state, including Download, leave for the
        /// main window.
        /// </summary>
        private void MyGamesBack()
        {

            switch (m_myGamesState)
            {
                case MyGamesState.Details:          // return to game list
                    SetMyGamesState(MyGamesState.List);
                    break;
                case MyGamesState.List:             // display main window
                default:
                    m_pGame.DisplayMainWindow(true);
                    break;
            }

        }
        private void MyGamesSetAll(bool all)
        {
            m_showAvailable = all;
            LoadProductList();
        }
        /// <summary>
        /// sel is the delete button's full control id; after shifting it down, the product index is
        /// stored for MyGamesDeleteItem to use when the user confirms.
        /// </summary>
        private void MyGamesAskDeleteItem(int sel)
        {
            m_selectGame = false;

            sel >>= 16;
            if (sel >= 0 && sel < m_products.Count)
            {
                GInAppProduct pProduct = m_products[sel];
                m_delGameIdx = sel;
                string pMessage = string.Format("This will delete all of the data for {0}.  You can choose to re-download the game later for free, but all of your saved games (for this version) will be lost.", pProduct.m_pName);
                m_pGame.QueryMessage("Delete Game", pMessage, (int)MessageId.DeleteGame, this, "Delete", "Cancel");
            }
        }
        private void MyGamesRefresh()
        {
            // The handle is kept so that UpdateProductsComplete can close this box when the
            // refresh finishes.
            m_pRefreshMessage = m_pGame.QueryMessage("Updating", "Updating game list...", (int)MessageId.RefreshMsg, this, "OK", null);
            UpdateProducts(true, m_pEmail);
        }
        /// <summary>
        /// Cycles NewestFirst to OldestFirst to Alphabetical and back, and shows the image for the
        /// newly chosen order. Any other value is left unchanged, but the list is still rebuilt.
        /// </summary>
        private void MyGamesSort()
        {
            switch (m_myGamesCompare)
            {
                case GInAppProducts.CompareType.NewestFirst:
                    m_Sort.SetButtonImages("mygamesoldest.png", "mygamesoldest_pressed.png", null, null);
                    m_myGamesCompare = GInAppProducts.CompareType.OldestFirst;
                    break;
                case GInAppProducts.CompareType.OldestFirst:
                    m_Sort.SetButtonImages("mygamesalpha.png", "mygamesalpha_pressed.png", null, null);
                    m_myGamesCompare = GInAppProducts.CompareType.Alphabetical;
                    break;
                case GInAppProducts.CompareType.Alphabetical:
                    m_Sort.SetButtonImages("mygamesnewest.png", "mygamesnewest_pressed.png", null, null);
                    m_myGamesCompare = GInAppProducts.CompareType.NewestFirst;
                    break;
            }
            LoadProductList();
        }
        public GResult OnClicked(GButton pButton, int ctlId)
        {
            // Only the low 16 bits are compared, because delete buttons carry a row index in the
            // upper bits.
            switch ((Id)(ctlId & 0x0ffff))
            {
                case Id.Back:
                    MyGamesBack();
                    break;
                case Id.MyGames:
                    MyGamesSetAll(false);
                    break;
                case Id.AllGames:
                    MyGamesSetAll(true);
                    break;
                case Id.DeleteGame:
                    MyGamesAskDeleteItem(ctlId);
                    break;
                case Id.Refresh:
                    MyGamesRefresh();
                    break;
                case Id.Sort:
                    MyGamesSort();
                    break;
                case Id.List:
                    break;
                case Id.WebView:
                    break;
            }

            return GResult.Ok;
        }
        /// <summary>
        /// gets a product table row
        /// </summary>
        /// <param name="idx">the product's index into the product array</param>
        /// <returns>the table row containing the specified product</returns>
        private GWindow GetProductTableRow(int idx)
        {
            for (int i = 0; i < m_List.Count(); i++)
            {
                GWindow pWindow = m_List.GetItem(i);

                if ((int)pWindow.m_property == idx)
                {
                    return pWindow;
                }
            }
            return null;
        }

        /// <summary>
        /// Refreshes one row in place instead of rebuilding the table; nothing changes if the
        /// product is not present in the current tab.
        /// </summary>
        private void UpdateGameItem(string pProductId)
        {
            if (m_List != null)
            {
                int idx;
                if ((idx = m_products.GetProductIndex(pProductId, m_showAvailable)) >= 0)
                {
                    GWindow pWindow = GetProductTableRow(idx);
                    if (pWindow != null)
                    {
                        GInAppProduct pProduct;
                        if ((pProduct = m_products.FindProduct(pProductId)) != null)
                        {
                            if (pWindow != null)
                            {
                                // No flags argument is passed, so the default of 1 applies instead
                                // of the product's cost.
                                SetGameItem(
                                    pWindow, pProduct.m_pName, pProduct.m_pDescription,
                                    m_products.GetIconPath(pProduct), pProduct.m_downloaded ? 1 : 0,
                                    pProduct.m_status, pProduct.m_localizedPrice,
                                    m_pGame.IsCurrentVersion(pProduct.m_pProductId), idx);
                            }
                        }
                    }
                }
            }
        }

        #region GInAppProductsAdvise
        /// <summary>
        /// Product download complete call back
        /// </summary>
        /// <param name="pProducts">The products object</param>
        /// <param name="pProduct">The pertinent product</param>
        /// <param name="result">GResult.Ok if the downloaded product is avilable, GResult.Fail otherwise</param>
        public void ProductDownloadComplete(GInAppProducts pProducts, GInAppProduct pProduct, GResult result)
        {
            // On success the flag is persisted before the row is refreshed. A cancelled download
            // shows no error, and the overlay is dismissed in every case.
            if (result == GResult.Ok)
            {
                pProduct.m_downloaded = true;
                m_products.Save();
                if (m_List != null)
                {
                    UpdateGameItem(pProduct.m_pProductId);
                }
                SetMyGamesState(MyGamesState.List);
            }
            else if (result != GResult.Cancelled)
            {
                m_pGame.ErrorMessage("Error", "Download Failed!");
            }
            DismissDownloadOverlay();
        }
        /// <summary>
        /// Product download progress call back
        /// </summary>
        /// <param name="pProducts">The products object</param>
        /// <param name="pProduct">The pertinent product</param>
        /// <param name="current">The current number of bytes downloaded</param>
        /// <param name="size">The total size of the file</param>
        /// <param name="install">true if the download has been halted and the game is being installed</param>
        /// <returns>true if the calling module should cancel the download</returns>
        public bool ProductDownloadProgress(GInAppProducts pProducts, GInAppProduct pProduct, int current, int size, bool install)
        {
            // Always returns false; cancelling happens only through the overlay's Cancel button.
            // The KB value uses integer division, so 1536000 bytes shows as 1500 KB.
            if (m_pDownloadOverlay != null)
            {
                string pText;
                if (install)
                {
                    pText = string.Format("Installing...");
                }
                else
                {
                    pText = string.Format("Downloading: {0} KB", current / 1024);
                }
                m_pDownloadOverlay.SetMessage(pText);
            }
            return false;
        }
        /// <summary>
        /// Product update complete call back
        /// </summary>
        /// <param name="pProducts">The products object</param>
        public void UpdateProductsComplete(GInAppProducts pProducts)
        {
            // May already be null if the user dismissed the box, since ButtonClicked clears the
            // handle.
            if (m_pRefreshMessage != null)
            {
                m_pRefreshMessage.Close();
                m_pRefreshMessage = null;
            }
            LoadProductList();
        }
        /// <summary>
        /// Purchse complete call back
        /// </summary>
        /// <param name="pProduct"></param>
        /// <param name="result"></param>
        public void PurchaseComplete(GInAppProduct pProduct, GInAppErrors result)
        {
            // After a purchase the owned tab is shown. AlreadyOwned is treated as success once bit
            // value 1 is set in the status, so the download still goes ahead.
            m_showAvailable = false;
            if (result == GInAppErrors.AlreadyOwned)
            {
                // mark it as purchased and continue with the download
                pProduct.m_status |= 1;
                result = GInAppErrors.None;
            }
            LoadProductList();
            // Resets the web view to a local help page so the details page is not left loaded.
            m_WebView.SetFile("Help/PurchaseApp.htm");
            SetMyGamesState(MyGamesState.List);
            if (result == GInAppErrors.None)
            {
                DownloadProduct(pProduct);
            }
            else if (result == GInAppErrors.PaymentPending)
            {
                m_pGame.ErrorMessage("Payment Pending", "Your payment is pending. Refresh this page when it is complete.");
            }
            else if (result != GInAppErrors.UserCancelled)
            {
                m_pGame.ErrorMessage("Error", string.Format("Purchase error ({0}), contact support@vendor.example", (int)result));
            }
        }
        #endregion
        /// <summary>
        /// Maps a table row index to the product index stored on that row.
        /// </summary>
        private int GetMyGamesProductIdx(int idx)
        {
            GWindow pItem = m_List.GetItem(idx);
            return (int)pItem.m_property;
        }
        private GInAppProduct GetMyGamesProduct(int idx)
        {
            GWindow pItem = m_List.GetItem(idx);
            int prodIdx = (int)pItem.m_property;
            return m_products.GetProduct(prodIdx);
        }

        /// <summary>
        /// Non-store entries navigate by id content: an id containing "more" is checked first, then
        /// "alt"; any other id does nothing.
        /// </summary>
        private void ProcessProductMessage(GInAppProduct pProduct)
        {
            if (pProduct.m_pProductId.IndexOf("more") >= 0)
            {
                m_pGame.DisplayMoreGames();
            }
            else if (pProduct.m_pProductId.IndexOf("alt") >= 0)
            {
                m_pGame.GotoAltVersion();
            }
        }
        private void DisplayDownloadOverlay()
        {
            // The overlay's Cancel button reports MessageId.CancelDownload to ButtonClicked.
            m_pDownloadOverlay = m_pGame.m_pCurrentWindow.Query("Download", "Downloading...", (int)MessageId.CancelDownload, this, "Cancel", null);
        }
        private void DismissDownloadOverlay()
        {
            if (m_pDownloadOverlay != null)
            {
                m_pDownloadOverlay.Close();
                m_pDownloadOverlay = null;
            }
        }
        /// <summary>
        /// If the download cannot start, the overlay is closed at once; otherwise
        /// ProductDownloadComplete closes it.
        /// </summary>
        private void DownloadProduct(GInAppProduct pProduct)
        {
            SetMyGamesState(MyGamesState.List);
            DisplayDownloadOverlay();
            if (m_products.DownloadProduct(pProduct.m_pProductId) != GResult.Ok)
            {
                DismissDownloadOverlay();
            }
        }
        /// <summary>
        /// Checks run in order: navigation entries, the minimum-version check, denied status,
        /// unowned (opens the details page), downloaded (makes it current), and owned but not
        /// downloaded (starts the download). m_selectGame is reset at the end whether or not the
        /// selection was handled.
        /// </summary>
        private void ItemSelectedMyGames(int sel)
        {
            if (m_selectGame)
            {
                int prodIdx = GetMyGamesProductIdx(sel);
                if (prodIdx >= 0)
                {
                    GInAppProduct pProduct;
                    if ((pProduct = GetMyGamesProduct(sel)) != null)
                    {
                        if (pProduct.m_pStoreId.Length == 0 && pProduct.m_pProductId != null)
                        {
                            ProcessProductMessage(pProduct);
                        }
                        else if (pProduct.m_minVersion > GInAppProducts.ProductVersion)
                        {
                            m_pGame.QueryMessage("Update Required", "In order to access this content, you must update this version of FlipPix.", -1, null, "OK", null);
                        }
                        else if (pProduct.IsDenied())
                        {
                            m_pGame.QueryMessage("Error", "There is a problem with this version, please contact us at support@vendor.example for further help.", -1, null, "OK", null);
                        }
                        else if (!pProduct.IsOwned())
                        {
                            if (GInet.IsConnected())
                            {
                                if (pProduct.m_pUrl != null)
                                {
                                    // Adds the localized price and a sale flag to the page URL; a
                                    // negative cost sends sale=yes.
                                    m_WebView.SetUrl(string.Format(
                                    "{0}/{1}?price={2}&sale={3}",
                                    GSystem.GSystem.szBaseUrl, pProduct.m_pUrl, pProduct.m_localizedPrice, (pProduct.m_cost < 0) ? "yes" : "no"));
                                    SetMyGamesState(MyGamesState.Details);
                                    m_WebView.SetFocus();
                                }
                            }
                            else
                            {
                                m_pGame.QueryMessage("My Games", "You are not connected to the internet", -1, null, "OK", null);
                            }
                        }
                        else if (pProduct.m_downloaded)
                        {
                            // Records the product as the active version and saves both stores
                            // before returning to the main window.
                            SetGameData(pProduct == null ? null : pProduct.m_pProductId);
                            pProduct.SetLastUsed();
                            m_products.Save();
                            m_pGame.SaveAccount();
                            m_pGame.DisplayMainWindow(true);
                        }
                        else if (pProduct.IsOwned())
                        {
                            pProduct.SetLastUsed();
                            m_products.Save();
                            DownloadProduct(pProduct);
                        }
                    }
                }
            }
            m_selectGame = true;
        }
        public void SelectionChanged(GTable pTable, int id, int sel)
        {

        }
        /// <summary>
        /// Only selections from the product list table are handled.
        /// </summary>
        public void ItemSelected(GTable pTable, int id, int sel)
        {
            switch (id)
            {
                case (int)Id.List:
                    ItemSelectedMyGames(sel);
                    break;
                default:
                    break;
            }
        }
        private void CancelDownload()
        {
            m_products.CancelDownload();
        }
        /// <summary>
        /// Set by MyGamesAskDeleteItem and consumed by MyGamesDeleteItem, which resets it to -1
        /// afterwards.
        /// </summary>
        private int m_delGameIdx;

        /// <summary>
        /// Removes the product's content folder when a data path exists, marks it not downloaded,
        /// and rebuilds the list before saving, so the row shows "Download" again.
        /// </summary>
        private void MyGamesDeleteItem()
        {
            if (m_delGameIdx >= 0 && m_delGameIdx < m_products.Count)
            {
                GInAppProduct pProduct = m_products[m_delGameIdx];
                string pDataPath;
                if ((pDataPath = m_products.GetDataPath(pProduct)) != null)
                {      // delete the content
                    GSystem.GSystem.DeleteFolder(pDataPath);
                }
                pProduct.m_downloaded = false;
                LoadProductList();
                m_products.Save();
                m_delGameIdx = -1;    // safeguard
            }
        }
            /// <summary>
            /// This method handles the message box button clicks
            /// </summary>
            /// <param name="id">An identifier denoting which message box was clicked</param>
            /// <param name="idx">The message box button index (0-first button, 1-second button)</param>
        public void ButtonClicked(int id, int idx)
        {
            // Button index 0 is the first button, which is "Delete" in the delete box and the only
            // button in the others.
            switch ((MessageId)id)
            {
                case MessageId.CancelDownload:
                    // The overlay closes itself after this call.
                    m_pDownloadOverlay = null;
                    CancelDownload();
                    break;
                case MessageId.DeleteGame:
                    if (idx == 0)
                    {
                        MyGamesDeleteItem();
                    }
                    // Selection is re-enabled whether the user chose Delete or Cancel.
                    m_selectGame = true;
                    break;
                case MessageId.RefreshMsg:
                    // The user closed the box, so UpdateProductsComplete must not close it again.
                    m_pRefreshMessage = null;
                    break;
            }
        }

        #region IGWebViewAdvise
        /// <summary>
        /// The web page signals actions through its URL. "?inapp=" must not be at position 0, and
        /// the text after its 7 characters is the product id to buy; for example, "page?inapp=abc"
        /// buys "abc". "?url=" opens the rest of the URL externally and steps the web view back, so
        /// the details page stays shown.
        /// </summary>
        public GResult PageLoaded(GWebView pWebView, int id, string pUrl)
        {
            if (pUrl != null)
            {
                int urlIdx;
                if ((urlIdx = pUrl.IndexOf("?inapp=")) > 0)
                {
                    m_products.Purchase(pUrl.Substring(urlIdx + 7));
                }
                else if ((urlIdx = pUrl.IndexOf("?url=")) >= 0)
                {
                    GInet.LaunchUrl(pUrl.Substring(urlIdx + 5));
                    pWebView.Back();
                }
            }
            return GResult.Ok;
        }
        /// <summary>
        /// Every page load is allowed to proceed.
        /// </summary>
        public GResult PageLoading(GWebView pWebView, int id, string pUrl)
        {
            return GResult.Ok;
        }
        #endregion
    }
}
