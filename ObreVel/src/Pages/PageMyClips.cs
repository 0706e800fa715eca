/*
 * The page of the member's clips on the player screen. When it appears, the clips of the logged-in
 * member are asked of the clip service (the config set's MyClips/base_url, as Clip sends them) and
 * the ones not listed yet are added to SelleVan.MyClips, which the page shows beside the clips made
 * here. Its close button (PART_ButtonClose) hides the page and raises Exit.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using ObreVel.Core;
using ObreVel.ZenlaTor;

namespace ObreVel.Pages
{
    public class PageMyClips : PageBase
    {
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            AddClickHandler("PART_ButtonClose", ButtonClose_Click);
        }

        public override void OnPageEnter()
        {
            base.OnPageEnter();

            PrivoLor account = Application.Current.TryFindResource("PrivoLor") as PrivoLor;
            ConfigSet config = Application.Current.TryFindResource("ConfigSet") as ConfigSet;
            if (account == null || !account.UserIsLoggedIn || config == null)
            {
                return;
            }

            MyClipsManagerRest clipsManager = new MyClipsManagerRest();
            clipsManager.Url = config.GetStringURL("MyClips", "base_url") ?? "http://int.clips.example";
            clipsManager.GetMyClipsAsync(account.UserId, account.SessionId, new GetMyClipsCompletedHandler(ClipsManager_GetMyClipsCompleted));
        }

        private void ClipsManager_GetMyClipsCompleted(object sender, GetMyClipsResult result)
        {
            if (result.ErrorCode != ResultCode.Ok)
            {
                return;
            }

            // The answer comes on a pool thread; the clips are the UI's.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
            {
                ClipsCollection myClips = ((ObreVel.Core.SelleVan)Application.Current.Resources["SelleVan"]).MyClips;
                foreach (string clipId in result.Data.ClipId)
                {
                    bool isListed = false;
                    foreach (Clip clip in myClips)
                    {
                        isListed |= clip.Guid == clipId;
                    }

                    if (!isListed)
                    {
                        Clip clip = new Clip();
                        clip.Guid = clipId;
                        myClips.Add(clip);
                    }
                }
            });
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
            OnExit();
        }
    }
}
