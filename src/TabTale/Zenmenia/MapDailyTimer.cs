/*
 * Shows a countdown to the daily reset on a UI Text, and hides a set of transforms once the reset
 * is reached or the watched scene unlocks. Start runs UpdateRemainingTimeLabel on mainController,
 * which reads mainController.dailyRemaining again each second. Reaching zero also adds one to
 * recordStateModel.dailyInvitationCount.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

namespace TabTale.Zenmenia
{
    public class MapDailyTimer : GameView
    {
        //隐藏的UI
        public Transform[] hideTrans;
        /**********************************显示时间的Text************/
        public Text timeUIText;

        /// <summary>
        /// The countdown keeps running only while this scene is locked; the default is Park.
        /// </summary>
        public GameSceneID checkSceneID = GameSceneID.Park;

        [Inject]
        public GameMainController mainController { get; set; }

        [Inject]
        public GameRecordStateModel recordStateModel { get; set; }

        protected override void Start()
        {
            base.Start();
            // Started on mainController, the coroutine belongs to that object rather than this
            // view, which is why the loop checks whether timeUIText still exists.
            this.mainController.StartCoroutine(UpdateRemainingTimeLabel());
        }

        private IEnumerator UpdateRemainingTimeLabel()
        {
            TimeSpan remainingTime = mainController.dailyRemaining;
            Debug.LogWarning("remainingTime : "+remainingTime.TotalSeconds);

            // If the time is already up or the scene already unlocked, the UI hides at once, and
            // the count goes up only when the reset was reached. Leaving through yield break skips both.
            while (remainingTime.TotalSeconds > 0 && mainController.GetSceneIsLocked(checkSceneID))
            {
                if (timeUIText == null)
                {
                    yield break;
                }
                // Hours is the TimeSpan's hour component, without days, so 1 h 5 min 9 s shows as
                // 01:05:09.
                string timeText = string.Format("{0:D2}:{1:D2}:{2:D2}", remainingTime.Hours, remainingTime.Minutes, remainingTime.Seconds);
                if (timeUIText != null)
                {
                    timeUIText.text = timeText;
                }

                yield return new WaitForSeconds(1);
                remainingTime = mainController.dailyRemaining;
            }
            if (remainingTime.TotalSeconds <= 0)
                recordStateModel.dailyInvitationCount = Mathf.Clamp(recordStateModel.dailyInvitationCount + 1, 0, int.MaxValue);
            for (int i = 0; i < hideTrans.Length; i++)
            {
                if (hideTrans[i] != null)
                {
                    hideTrans[i].gameObject.SetActive(false);
                }
            }
        }
    }
}
