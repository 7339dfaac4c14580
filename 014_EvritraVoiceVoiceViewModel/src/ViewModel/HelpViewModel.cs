/*
 * Picks two help suggestions to show when the help view model is created. The constructor calls
 * CalcUIDisplayList once. That method joins the general, robot and media-card tip lists and draws
 * two entries at random into UIDisplayList.
 */
using Evritra.Voice.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.Voice.VoiceViewModel.ViewModel
{
    public class HelpViewModel : VoiceViewModelBase
    {
        #region Field element
        /// <summary>
        /// General voice-command examples; the two lists below are appended to this one before
        /// drawing.
        /// </summary>
        private List<string> _allTipList = new List<string>() { 
                "来首流行的歌吧", "打开控制面板", "PPT下一页", "我想卸载程序", "PPT上一页",
                "我要提建议", "来首刘德华的歌", "打开智慧助手", "打开电脑管家", "我要吐槽",
                "今天星期几", "今天需要带伞吗", "今天有雨吗", "开始放映PPT", "今天的天气怎么样",
                "打开蓝牙", "声音大一些", "屏幕暗一些", "屏幕太亮了", "我想玩成语接龙",
                "2的平方", "打开PPT", "开始放映", "播放PPT", "退出PPT"};
        private List<string> _robotTipList = new List<string>() {
                "为什么我的电脑这么卡？", "怎么更新系统补丁？","如何办理延保？"};

        private List<string> _mediaCardTipList = new List<string>() {"播放相声","播放小说","播放评书"};
        #endregion

        #region Element
        /// <summary>
        /// Set once by the constructor and holds the two drawn tips.
        /// </summary>
        public List<string> UIDisplayList{get;set;}
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public HelpViewModel()
        {
            ModelServiceType = ServiceType.Help;
            UIDisplayList = CalcUIDisplayList();
        }

        #region Element calc
        private List<string> CalcUIDisplayList()
        {
            var tmpList = _allTipList;
            tmpList.AddRange(_robotTipList);
            tmpList.AddRange(_mediaCardTipList);

            // The seed comes from the current millisecond, so it is a value from 0 to 999.
            var r = new Random(DateTime.Now.Millisecond);
            var ret = new List<string>();

            var index = -1;
            // Each pass draws an index from 0 to Count-1 and removes that entry, so the same list
            // position cannot be picked twice. The loop stops once two tips are collected.
            for (int i = 0; ret.Count < 2; ++i)
            {
                index = r.Next(0, tmpList.Count);
                if (index == tmpList.Count)
                    index = tmpList.Count - 1;

                Logger.Instance.Info("HelpViewModel", "UIDisplayList", "randomIndex is {0} and value is", new object[]{ index, tmpList[index]});
                ret.Add(tmpList[index]);
                tmpList.RemoveAt(index);
            }

            return ret;
        }
        #endregion

    }
}
