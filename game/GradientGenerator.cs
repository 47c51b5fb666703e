/*
 * Empty MonoBehaviour that adds no behaviour beyond being attachable to GameObjects.
 */
using UnityEngine;

public class GradientGenerator : MonoBehaviour
{
}
