// Plain stand-in for the game's IslandHorizon (Assembly-CSharp): loads an island's scene when the
// player comes near and unloads it when far, checked once per cooldown. Starting (menu) islands stay
// loaded.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class IslandHorizon : MonoBehaviour
{
    private const float Cooldown = 2f;
    private const float LoadDistance = 1000f;

    public bool startingIsland;
    public int islandIndex;
    private float loadUnloadCoolown = Cooldown;
    private bool sceneLoaded;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LateUpdate()
    {
        if (startingIsland)
        {
            return;
        }
        loadUnloadCoolown -= Time.deltaTime;
        if (loadUnloadCoolown > 0f)
        {
            return;
        }
        loadUnloadCoolown = Cooldown;
        bool near = Vector3.Distance(Camera.main.transform.position, transform.position) < LoadDistance;
        if (near && !sceneLoaded)
        {
            SceneManager.SetLoaded(islandIndex, true);
            sceneLoaded = true;
        }
        else if (!near && sceneLoaded)
        {
            SceneManager.SetLoaded(islandIndex, false);
            sceneLoaded = false;
        }
    }
}
