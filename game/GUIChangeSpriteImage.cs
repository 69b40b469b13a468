/*
 * An Image that switches between named sprites: slot i of mSprites is named by slot i of
 * mSpriteNames, and propsCount is the number of slots in use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GUIChangeSpriteImage : Image
{
    public int propsCount;
    public List<string> mSpriteNames = new List<string>();
    public List<Sprite> mSprites = new List<Sprite>();

    public Sprite GetSprite(string spriteName)
    {
        int index = mSpriteNames.IndexOf(spriteName);
        return index >= 0 && index < propsCount && index < mSprites.Count ? mSprites[index] : null;
    }

    public void SetSprite(string spriteName)
    {
        Sprite sp = GetSprite(spriteName);
        if (sp != null)
        {
            sprite = sp;
        }
    }
}
