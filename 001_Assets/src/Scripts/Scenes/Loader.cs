/*
 * Single black-screen loader reused across scene changes through s_current. LoadLevel fades in a
 * screen, or reuses one, and loads the scene after 0.3 s. The next scene calls
 * FinishLoading().Hide(), which creates an instant screen when none exists, so hiding always has
 * something to fade out.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Loader : MonoBehaviour
{
    private static Loader s_current;

    private PPBlackScreen _screen;

    public static void LoadLevel(string sceneName)
    {
        var loader = s_current ? s_current : Show(false);
        loader.StartCoroutine(loader.Load(sceneName));
    }

    public static Loader FinishLoading()
    {
        return s_current ? s_current : Show(true);
    }

    private static Loader Show(bool instant)
    {
        var screen = PPBlackScreen.Create(instant);
        var loader = screen.gameObject.AddComponent<Loader>();
        loader._screen = screen;
        s_current = loader;
        return loader;
    }

    private IEnumerator Load(string sceneName)
    {
        yield return new WaitForSeconds(0.3f);
        SceneManager.LoadScene(sceneName);
    }

    public YieldInstruction Hide()
    {
        if (s_current == this)
            s_current = null;
        return _screen ? _screen.Hide() : null;
    }
}
