// The game's own Garbler, re-created from its callers in src/ (not the original source).
using System;
using UnityEngine;

/// <summary>
/// Garbles the text shown by a Typer on the same object, as a visual effect.
/// </summary>
public class Garbler : MonoBehaviour
{
    public string PrepString(string s)
    {
        throw new NotImplementedException();
    }

    public void Begin()
    {
        throw new NotImplementedException();
    }

    public string ReturnHazardousChars(string s)
    {
        throw new NotImplementedException();
    }
}
