using TMPro;
using UnityEngine;

/// <summary>
/// A field check run by ButtonValidator; an invalid field shows its warning text.
/// </summary>
public abstract class InputValidator : MonoBehaviour
{
    public bool isMandatory;
    public TMP_Text warningTextObject;

    /// <summary>
    /// Message shown in warningTextObject when a non-empty value is invalid.
    /// </summary>
    public string error;

    public abstract bool IsFieldValid();
}
