/*
 * Checks that both plugins are registered with BepInEx's Chainloader and that the log reports
 * every part as hooked, with none of the not-found or failure messages.
 */
using BepInEx.Bootstrap;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void BothPluginsLoadAndEveryPartHooksItsTarget()
        {
            Host.Load();
            Assert.True(Chainloader.PluginInfos.ContainsKey("peaksentinel"));
            Assert.True(Chainloader.PluginInfos.ContainsKey(Host.Guid));
            string log = Host.Log;
            Assert.DoesNotContain("找不到", log);
            Assert.DoesNotContain("接入失败", log);
            Assert.DoesNotContain("加载失败", log);
            foreach (string part in new[] { "物品防护：已接入", "检查点恢复：已接入", "特效兼容：已接入", "中毒状态兼容：已接入", "关键/广域伤害分组：已接入",
                "水中飞行兼容：已接入", "僵尸咬人兼容：已接入", "永久信任：已接入", "自选黑名单：已接入", "原版物品开关：已接入", "背包同步兼容：已接入", "汉化：已接入" })
                Assert.Contains(part, log);
        }
    }
}
