// Stand-in for TextMeshPro: a text on screen and an input field, each only its text.
using UnityEngine;

namespace TMPro;

public class TMP_Text : Component
{
    public string text = "";
}

public class TMP_InputField : Component
{
    public string text = "";
}
