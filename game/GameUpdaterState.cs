/*
 * Where the resource updater is.
 */
public enum GameUpdaterState
{
    None,
    DownloadingResList,
    DownLoadingApp,
    NetworkError,
    Cancel,
    Success,
}
