// Stand-in for Unity's scene loading: the scene is built at the end of the frame by the builder that the start registered.
namespace UnityEngine.SceneManagement;

public static class SceneManager
{
    public static void LoadScene(string name) => Engine.scene = name;
}
