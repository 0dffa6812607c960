/*
 * Holds logo textures and URL strings set in the inspector, with no behaviour.
 */
using System;
using UnityEngine;

[Serializable]
public class SharingMenu : MonoBehaviour
{
    public Texture2D[] logos;
    public string[] urls;
}
