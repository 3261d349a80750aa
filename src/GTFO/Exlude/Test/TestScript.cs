/*
 * A Unity component that holds a name and a prefab reference.
 */
using UnityEngine;

namespace GTFO.Exlude.Test
{
    public class TestScript : MonoBehaviour
    {
        public string Name;
        public GameObject prefab;
    }
}
