/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Serialization;

public class DebugController : MonoBehaviour
{

}
