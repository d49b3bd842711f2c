/*
 * Tests permanent trust, which stores user IDs one per line in a trust file in the BepInEx config
 * folder and reads them back on load. OpenProfile drives the Players page as a user would, and the
 * tests flip the profile toggles, then inspect the file and the Trust state.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class TrustTests
    {
        private static string TrustFile
        {
            get { return Path.Combine(Paths.ConfigPath, "PeakSentinelEnhanceChinese.trust.txt"); }
        }

        private static bool InFile(string userId)
        {
            return File.Exists(TrustFile) && File.ReadAllLines(TrustFile).Contains(userId);
        }

        // Opens the Players page and clicks the player's row; answers the profile's toggles in order.
        private static Toggle[] OpenProfile(string nickName)
        {
            Host.Sentinel.Window.Open();
            Transform page = Host.Sentinel.Window.Page(2);
            page.GetComponentsInChildren<Button>(true)
                .First(button => Regex.Replace(button.GetComponentInChildren<TMP_Text>(true).text, "<[^>]*>", "") == nickName).onClick.Invoke();
            // The toggles come back in sibling order, trust first and permanent second, as the
            // test below asserts.
            return page.Find("Profile").GetComponentsInChildren<Toggle>(true);
        }

        private static string LabelOf(Toggle toggle)
        {
            return toggle.GetComponentInChildren<TMP_Text>(true).text;
        }

        [Fact]
        public void PermanentTrustSavesAndLocksTheHostsTrust()
        {
            Host.Load();
            var player = Host.OwnerOf(Host.Join("Keeper"));
            Toggle[] toggles = OpenProfile("Keeper");
            Assert.Equal(2, toggles.Length);
            Toggle trust = toggles[0], permanent = toggles[1];
            Assert.Equal("信任该玩家", LabelOf(trust));
            Assert.StartsWith("永久信任该玩家", LabelOf(permanent));
            Assert.Equal(trust.transform.GetSiblingIndex() + 1, permanent.transform.GetSiblingIndex());
            Assert.True(permanent.gameObject.activeSelf);

            // Turning permanent trust on writes the ID to the file, trusts the player, and forces
            // the normal trust toggle on and locked.
            permanent.isOn = true;
            Assert.True(InFile(player.UserId));
            Assert.True(Host.Sentinel.Report.Trust.IsTrusted(player));
            Assert.True(trust.isOn);
            Assert.False(trust.interactable);

            // Turning it off removes the line and the trust, and unlocks the trust toggle.
            permanent.isOn = false;
            Assert.False(InFile(player.UserId));
            Assert.False(Host.Sentinel.Report.Trust.IsTrusted(player));
            Assert.True(trust.interactable);

            // The host's own profile hides the permanent toggle; the earlier reference shows this,
            // so the same Toggle object serves every profile.
            OpenProfile(PhotonNetwork.LocalPlayer.NickName);
            Assert.False(permanent.gameObject.activeSelf);
        }

        [Fact]
        public void LaterLoadTrustsUserIdsFromTheFile()
        {
            Host.Load();
            var saved = Host.OwnerOf(Host.Join("Saved"));
            var commented = Host.OwnerOf(Host.Join("Commented"));
            // Surrounding spaces are trimmed, lines starting with # are skipped and blank lines
            // ignored; the file is read only on load, so trust applies after Reload.
            File.AppendAllLines(TrustFile, new[] { "  " + saved.UserId + " ", "# " + commented.UserId, "" });
            Assert.False(Host.Sentinel.Report.Trust.IsTrusted(saved));
            Host.Reload();
            Assert.True(Host.Sentinel.Report.Trust.IsTrusted(saved));
            Assert.False(Host.Sentinel.Report.Trust.IsTrusted(commented));
            Assert.True(OpenProfile("Saved")[1].isOn);
        }
    }
}
