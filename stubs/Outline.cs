// Stand-in for the outline renderer effect: enabled is whether its object is outlined.
using UnityEngine;

public class Outline : MonoBehaviour { }
