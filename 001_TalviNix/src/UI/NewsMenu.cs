/*
 * Pages through the announcements list one item at a time, showing its body, title, timestamp and
 * an "n/total" counter. The index wraps at both ends and is kept between visits.
 */
using System.Collections.Generic;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;

namespace TalviNix.UI
{
    public class NewsMenu : SimpleMenu<NewsMenu>
    {
        public TMP_Text bigTextContent;
        public TMP_Text bigTextTitle;
        public TMP_Text bigTextDate;
        public TMP_Text pageNumberText;
        
        int _curNewsIdx;
        List<TitleNewsItem> _news;

        public int CurrentNewsIdx
        {
            get => _curNewsIdx;
            set
            {
                // Wraps around the list. With 5 items, -1 becomes (5 - 1) % 5 = 4 and 5 becomes 10
                // % 5 = 0. This needs a non-empty list, and the wrap only holds for values down to
                // -Count, which ++ and -- always meet.
                _curNewsIdx = (_news.Count + value) % _news.Count;
                RefreshPageText();
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // Reads the list at activation, so the index from the last visit is kept while it
            // is still in range.
            _news = GameManagers.PlayFab.Announcements;
            // With no announcements the text fields keep whatever they showed before.
            if (_news.Count == 0) return;
            if (_curNewsIdx >= _news.Count) _curNewsIdx = 0;
            RefreshPageText();
        }

        public void RefreshPageText()
        {
            bigTextContent.text = _news[_curNewsIdx].Body;
            bigTextTitle.text = _news[_curNewsIdx].Title;
            bigTextDate.text = _news[_curNewsIdx].Timestamp.ToString();
            pageNumberText.text = $"{_curNewsIdx + 1}/{_news.Count}";
        }
        public void NextAnnouncement()
        {
            CurrentNewsIdx++;
        }
        public void PrevAnnouncement()
        {
            CurrentNewsIdx--;
        }
    }
}
