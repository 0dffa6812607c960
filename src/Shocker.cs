/*
 * Holds empty Start and Update methods, so the component has no behaviour.
 */
using UnityEngine;
using InControl;

[System.Serializable]
public class Shocker : MonoBehaviour
{	
    public virtual void Start()
    {
	
    }
	
    public virtual void Update()
    {
	
    }
}
