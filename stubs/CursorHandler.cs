// Stand-in for the game's cursor handler: it takes the cursor back every frame.
using System.Runtime.CompilerServices;
using UnityEngine;

public class CursorHandler : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
}
