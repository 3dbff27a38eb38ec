/*
 * Tints every child Image of this object grey while mSceneId is locked and white otherwise, and
 * checks again each time RequestUpdatePriceSignal fires.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapSceneLockViewController : TabTale.GameView
{
    public TabTale.Zenmenia.GameSceneID mSceneId;

    private Image[] mImages;

    Color normalColor = Color.white;
    Color lockColor = new Color(0.6705882f, 0.6705882f, 0.6705882f, 1);

    [Inject]
    public TabTale.Zenmenia.GameMainController mainController { get; set; }

    [Inject]
    public TabTale.Zenmenia.RequestUpdatePriceSignal requestUpdatePriceSignal { get; set; }

    protected override void OnRegister()
    {
        base.OnRegister();
        requestUpdatePriceSignal.AddListener(setSceneLocked);
        // The children are collected once, here, so Images added later are not tinted. This must
        // run before the first setSceneLocked call, because that call reads mImages.
        mImages = GetComponentsInChildren<Image>();
        setSceneLocked();
    }

    protected override void OnUnRegister()
    {
        // The listener is removed on unregister so the signal no longer calls setSceneLocked on
        // this view after it is gone.
        requestUpdatePriceSignal.RemoveListener(setSceneLocked);
        base.OnUnRegister();
    }

    void setSceneLocked()
    {
        Color image_Color = normalColor;
        if (mainController.GetSceneIsLocked(mSceneId))
        {
            image_Color = lockColor;
        }

        for (int i = 0; i < mImages.Length; i++)
        {
            mImages[i].color = image_Color;
        }
    }
}
