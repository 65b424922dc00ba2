// Stand-in for NGUI's UIInput: a text field. Keeps its text and selection and shows the text on its label;
// Type takes characters as the keyboard gives them, each passed through the validator.
using UnityEngine;

public class UIInput : MonoBehaviour
{
    // answers the character to insert, or 0 to refuse it
    public delegate char Validator(string currentText, char nextChar);

    public Validator validator;

    [SerializeField] string mText = "";
    bool mSelected;
    UILabel mLabel;

    public string text
    {
        get { return mText; }
        set { mText = value ?? ""; UpdateLabel(); }
    }

    public bool selected { get { return mSelected; } set { mSelected = value; } }

    // the keyboard typing into the field: it takes the focus, then each character in turn
    public void Type(string input)
    {
        selected = true;
        foreach (char c in input ?? "")
        {
            char ch = validator != null ? validator(mText, c) : c;
            if (ch != 0) mText += ch;
        }
        UpdateLabel();
    }

    void UpdateLabel()
    {
        if (mLabel == null) mLabel = GetComponentInChildren<UILabel>();
        if (mLabel != null) mLabel.text = mText;
    }
}
