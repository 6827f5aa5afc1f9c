// The DALTETEC manager base as the game's files name it without a namespace: the same singleton as DALTETEC.Data.Manager<T>.
using UnityEngine;

public class Manager<T> : DALTETEC.Data.Manager<T> where T : MonoBehaviour
{
}
