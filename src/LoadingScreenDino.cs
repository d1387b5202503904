/// <summary>
/// The dino loading screen shown while the book loads and between its scenes.
/// </summary>
public class LoadingScreenDino : BookStore.Misc.LoadingScreen
{
}
