/*
 * Declares the callback signatures used for session, settings, selection, occupancy, symbol and
 * timestamp notifications; the using directive serves TreeNode in OnSelectionChanged.
 */
using System.Windows.Forms;

namespace LorbeVan.CLProfiler
{
    public delegate void OnNewSessionAdded(Session session, bool isPreviousSession, bool isActiveProjectSession);

    public delegate void OnClearSessions(SessionManager sessionManager);

    public delegate void OnSessionNodeRemoved(SessionExplorer sender, SessionTreeNode node);

    public delegate void OnSessionNodeAddedAsync(SessionTreeNode node);

    public delegate void OnSettingChangedEventHandler(GlobalSettings settings);

    public delegate void OnSelectionChanged(TreeNode node);

    public delegate void OnShowOccupancy(OccupancyInfo occupancyInfo, int callIndex);

    /// <summary>
    /// Hands its result back through the out parameter symInfo rather than a return value.
    /// </summary>
    public delegate void OnSymbolInfoRequestEventHandler(uint tid, int idx, out SymbolInfo symInfo);

    public delegate void OnSourceNavigationRequestEventHandler(SymbolInfo symInfo);

    public delegate void OnInvalidTimestampEventHandler(string strTSEntry);
}
