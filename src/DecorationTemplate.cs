/*
 * Holds a decoration's name, its type and its scene GameObject.
 */
using UnityEngine;

public class DecorationTemplate
{
    public string name;

    public DecorationType type;

    public GameObject gameObject;
}
