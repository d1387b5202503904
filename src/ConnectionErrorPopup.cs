/// <summary>
/// Connection error popup that keeps the base popup's show and hide behaviour unchanged.
/// </summary>
public class ConnectionErrorPopup : BookStore.BasePopup {
}
