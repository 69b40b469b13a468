/*
 * Text tooltip that finds its Text child through PropsProxy and, when shown with non-null args,
 * displays args.ToString(); showing with null args keeps the previous text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToolTipText : ToolTip
{
    //font文本
    public Text TooltipText;
    protected override void Awake()
    {
        base.Awake();
        PropsProxy proxy = GetComponent<PropsProxy>();
        TooltipText = proxy.Get<Text>("Text");
    }

    public override void ShowToolTip(bool b, Vector3 mousePos, float wait = 0, object args = null)
    {
        base.ShowToolTip(b, mousePos,wait,args);
        if (b && args != null)
        {
            TooltipText.text = args.ToString();
        }
    }

    protected override void AnchorPosition()
    {
    }
}
