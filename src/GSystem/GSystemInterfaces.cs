/*
 * Declares the callback ("advise") and service interfaces through which GSystem controls, timers,
 * downloads, licensing, in-app products, messages and game windows report to their owners. Most
 * advise methods take the object that raised the event and its integer id, so one implementation
 * can tell several sources apart. The service interfaces IBaseUrl, IForceKeyboardDismissalService,
 * IKeyboardClick and IPackageName take no sender. The edit, slider, table, web-view and
 * game-window advise interfaces are internal, so only this assembly can implement them.
 */
namespace GSystem
{
    public interface IBaseUrl
    {
        string Get();
    }

    public interface IForceKeyboardDismissalService
    {
        void DismissKeyboard();
    }

    public interface IGButtonAdvise : IGControlAdvise
    {
        /// <summary>
        /// ctlId is the control's id; the game's Ids enum names these values.
        /// </summary>
        GResult OnClicked(GButton pButton, int ctlId);
    }

    /// <summary>
    /// Has no members; the button, custom-control, edit, slider, table and web-view advise
    /// interfaces all extend it.
    /// </summary>
    public interface IGControlAdvise
    {
    }

    public interface IGControlManager
    {
        void Connect(GWindow pWindow);
    }

    public interface IGCustomControlAdvise : IGControlAdvise
    {
        void Paint(GCustomControl pCtl, int id, GDC pDC, GRectF rect);
        void OnTouchEventBegin(GCustomControl pCtl, int id, GTouchEvents pEvents);
        void OnTouchEventMove(GCustomControl pCtl, int id, GTouchEvents pEvents);
        void OnTouchEventEnd(GCustomControl pCtl, int id, GTouchEvents pEvents);
        void OnStartScroll(GCustomControl pCtl, int id);
        void OnEndScroll(GCustomControl pCtl, int id, int dx, int dy);
        void OnMultiTap(GCustomControl pCtl, int id, GPointF pos, int nTaps);
        void OnLongPress(GCustomControl pCtl, int id, GPointF pos);
    }

    internal interface IGEditAdvise : IGControlAdvise
    {
        void TextChanged(GEdit pEdit, int id);
    }

    public interface IGEventAdvise
    {
        GResult Event(int id, object pData);
    }

    public interface IGInAppProductsAdvise
    {
        void ProductDownloadComplete(GInAppProducts pProducts, GInAppProduct pProduct, GResult result);
        bool ProductDownloadProgress(GInAppProducts pProducts, GInAppProduct pProduct, int current, int size, bool install);
        void UpdateProductsComplete(GInAppProducts pProducts);
        /// <summary>
        /// The Amazon-store Purchase calls this after the store replies, passing None,
        /// GeneralError, AlreadyOwned or InvalidProduct.
        /// </summary>
        void PurchaseComplete(GInAppProduct pProduct, GInAppErrors result);
    }

    public interface IGInetAdvise
    {
        GResult DownloadStart(GInet pInet, int id);
        GResult DownloadQueryAbort(GInet pInet, int id, int bytesDownloaded);
        GResult DownloadEnd(GInet pInet, int id, GResult result, int bytesDownloaded);
    }

    public interface IGLicenseAdvise
    {
        /// <summary>
        /// license is one of GLicenseResult's Error (-1), NotLicensed, Licensed or Check.
        /// </summary>
        void LicenseCheck(GLicense pLicense, GLicenseResult license);
        void Register(GLicense pLicense, GInet pINet, GResult result);
    }

    public interface IGMessageAdvise
    {
        void ButtonClicked(int id, int idx);
    }

    internal interface IGSliderAdvise : IGControlAdvise
    {
        void SliderMoved(GSlider pSlider, int id, int value);
    }

    internal interface IGTableAdvise : IGControlAdvise
    {
        void SelectionChanged(GTable pTable, int id, int sel);
        void ItemSelected(GTable pTable, int id, int sel);
    }

    public interface IGTimerAdvise
    {
        void Timeout(GTimer pTimer, int id);
    }

    internal interface IGWebViewAdvise : IGControlAdvise
    {
        GResult PageLoaded(GWebView pWebView, int id, string pUrl);
        GResult PageLoading(GWebView pWebView, int id, string pUrl);
    }

    public interface IGameObjectAdvise
    {
        void Event(GameObject pObject, GameObjectEventType e);
        int Compare(GameObject pObj1, GameObject pObj2);
    }

    internal interface IGameWindowAdvise
    {
        void ObjectSelected(GameWindow pWindow, GameObject pObject);
        void ObjectDropped(GameWindow pWindow, GameObject pObject);
        void ObjectMoved(GameWindow pWindow, GameObject pObject);
        /// <summary>
        /// Takes the same pair of objects as IGameObjectAdvise.Compare.
        /// </summary>
        int CompareObjects(GameObject pObj1, GameObject pObj2);
        void PaintComplete(GameWindow pWindow, GCustomControl pCtl, int id, GDC pDC, GRectF rect);
    }

    public interface IKeyboardClick
    {
        void KeyboardClick();
    }

    public interface IPackageName
    {
        string PackageName { get; }
    }
}
