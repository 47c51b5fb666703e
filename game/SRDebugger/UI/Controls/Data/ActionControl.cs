/*
 * Presents one debug action as a labelled button. SetMethod stores the method reference and writes
 * the label, turning a fixed set of known action names into display text. Start hooks the button
 * so that each click runs the stored reference. A click before any reference is set only logs a
 * warning. Any exception the action throws is logged rather than propagated, so one failing action
 * does not break the panel.
 */
using System;
using SRDebugger;
using SRF;
using SRF.Helpers;
using UnityEngine;
using UnityEngine.UI;

namespace SRDebugger.UI.Controls.Data
{
    /// <summary>
    /// Options control that exposes a single method reference through a button and a text label.
    /// </summary>
    public class ActionControl : OptionsControlBase
    {
        /// <summary>
        /// Set only through SetMethod and null until then, which ButtonOnClick checks on every
        /// click.
        /// </summary>
        private MethodReference _method;

        /// <summary>
        /// Both UI fields are marked required and are expected to be assigned on the object,
        /// because Start and SetMethod use them without a null check.
        /// </summary>
        [RequiredField]
        public Button Button;
        [RequiredField]
        public Text Title;

        /// <summary>
        /// Read-only view of the stored reference. Other code can see which action this control
        /// runs, but can only change it through SetMethod, which also updates the label.
        /// </summary>
        public MethodReference Method
        {
            get { return _method; }
        }

        /// <summary>
        /// The base Start runs first and the click listener is added after it, so clicks are
        /// handled only once this component has started.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            Button.onClick.AddListener(ButtonOnClick);
        }

        private void ButtonOnClick()
        {
            // A control whose SetMethod was never called, or was called with a null reference,
            // reaches this branch. It warns with this component as the log context so the object
            // can be located, then does nothing.
            if (_method == null)
            {
                Debug.LogWarning("[SRDebugger.Options] No method set for action control", this);
                return;
            }

            try
            {
                // The reference is invoked with a null argument and any return value is discarded.
                _method.Invoke(null);
            }
            catch (Exception e)
            {
                // Logging inside the handler keeps the exception from leaving the click callback.
                // The error line marks where it came from, and LogException keeps the full stack
                // trace.
                Debug.LogError("[SRDebugger] Exception thrown while executing action.");
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Stores the reference and sets the visible title. The switch matches exact,
        /// case-sensitive names: "ForceSave" gets its mapped label, while "forcesave", or any name
        /// not listed, hits no case because there is no default branch, so the name is shown
        /// unchanged. A null name likewise matches no case.
        /// </summary>
        public void SetMethod(string methodName, MethodReference method)
        {
            switch(methodName){
            		case "PrintDebugInfo": methodName = "打印调试信息(X)";break; 
            		case "RequestSync": methodName = "请求同步(X)";break; 
            		case "ClearSave": methodName = "清除缓存(X)";break; 
            		case "InitializeFacebookDevelopment": methodName = "初始化Facebook调试(X)";break; 
            		case "LoginWithFacebook": methodName = "Facebook登录(X)";break; 
            		case "InitializeFacebookRelease": methodName = "初始化Facebook发布(X)";break; 
            		case "RestartAppSoft": methodName = "温柔重启应用(X)";break; 
            		case "RestartAppHard": methodName = "强行重启应用(X)";break; 
            		case "LanguageInfo": methodName = "语言初始化(X)";break; 
            		case "LanguageMatchTests": methodName = "语言匹配测试(X)";break; 
            		case "ExploreLevel": methodName = "探索水平";break; 
            		case "Skip 1": methodName = "跳过一关";break; 
            		case "Skip 10": methodName = "跳过十关";break; 
            		case "Skip 100": methodName = "跳过百关";break; 
            		case "Add 1.000 coins": methodName = "添加1.000硬币";break; 
            		case "Add ticket": methodName = "添加挑战票(X)";break; 
            		case "Restore life": methodName = "恢复全部爱心";break; 
            		case "Take 1 life": methodName = "减少一个爱心";break; 
            		case "Add 1 life": methodName = "添加一个爱心";break; 
            		case "Take 1 dCh life": methodName = "取1千赫生命(X)";break; 
            		case "Take 10 dCh points": methodName = "取10点dCh(X)";break; 
            		case "Take 1 dCh point": methodName = "取1 dCh点(X)";break; 
            		case "Add 10 dCh points": methodName = "增加10点dCh点数(X)";break; 
            		case "Add 1 dCh point": methodName = "加1个dCh点";break; 
            		case "Take 10 flames": methodName = "减少10火焰";break; 
            		case "Take 1 flame": methodName = "减少1火焰";break; 
            		case "Add 10 flames": methodName = "增加10火焰";break; 
            		case "Add 1 flame": methodName = "增加1火焰";break; 
            		case "Take 1.000 coins": methodName = "减少1.000的硬币";break; 
            		case "Add 100.000 coins": methodName = "添加100.000硬币";break; 
            		case "Take ticket": methodName = "取票";break; 
            		case "Reset resources": methodName = "重置资源";break; 
            		case "Add 100PG": methodName = "存钱罐增加100";break; 
            		case "Take 100PG": methodName = "存钱罐减少100";break; 
            		case "Reset": methodName = "重置";break; 
            		case "Reset level tries": methodName = "尝试重置水平";break; 
            		case "Reset powerUps": methodName = "重置功率Ups";break; 
            		case "Unlock Lottery": methodName = "解锁彩票";break; 
            		case "Unlock Painter Dragon": methodName = "解锁画家龙";break; 
            		case "Select next dragon": methodName = "选择下一只龙";break; 
            		case "Unlock all dragon skins": methodName = "解锁所有龙皮";break; 
            		case "OffersInfo": methodName = "提供了信息";break; 
            		case "RepeatableInfo": methodName = "可重复的信息";break; 
            		case "ShowOfferFromMonetizationGroup": methodName = "礼包1";break; 
            		case "OpenRandomNonGroupOffer": methodName = "礼包2";break; 
            		case "OpenRandomRepeatableOffer": methodName = "礼包3";break; 
            		case "SelectNextRepeatableOfferPrefabs": methodName = "礼包4";break; 
            		case "RefreshOfferManager": methodName = "刷新固定礼包";break; 
            		case "LastIAPPurchase": methodName = "去年IAP购买";break; 
            		case "Update Time Label": methodName = "更新时间标签";break; 
            		case "Reset time to current": methodName = "复位时间到电流";break; 
            		case "Add 1 Minute": methodName = "添加1分钟";break; 
            		case "Add 5 Minutes": methodName = "添加5分钟";break; 
            		case "Add 15 Minutes": methodName = "添加15分钟";break; 
            		case "Add 1 Hour": methodName = "加1小时";break; 
            		case "Add 6 Hours": methodName = "加6小时";break; 
            		case "Add 1 Day": methodName = "加1天";break; 
            		case "HideVisibleCheats": methodName = "隐藏可见欺骗";break; 
            		case "ShowVideoAdvert": methodName = "显示视频广告";break; 
            		case "ValidateAdverts": methodName = "验证广告";break; 
            		case "ShowDeviceInfo": methodName = "显示设备信息";break; 
            		case "ShowCachingInfo": methodName = "显示缓存信息";break; 
            		case "ShowMemoryDebugInfo": methodName = "显示内存调试信息";break; 
            		case "BundleInfo": methodName = "包信息";break; 
            		case "ShowOutOfSpaceDialog": methodName = "显示超出空间的对话框";break; 
            		case "InstallValidationInfo": methodName = "安装验证信息";break; 
            		case "PrintSavePath": methodName = "打印保存路径";break; 
            		case "FiilUpDisk": methodName = "Fiil磁盘";break; 
            		case "DeleteFillUpDiskFile": methodName = "删除填满磁盘文件";break; 
            		case "ForceCrash": methodName = "力崩溃";break; 
            		case "PrintAppIdentifier": methodName = "打印App信息";break; 
            		case "ListLoadingElements": methodName = "列表加载元素";break; 
            		case "ForceSave": methodName = "保存力";break; 
            		case "ResetSave": methodName = "重置保存";break; 
            		case "OpenNotificationWindow": methodName = "打开通知窗口";break; 
            		case "OpenRateUsWindow": methodName = "美国窗口开放率";break; 
            		case "OpenPowerUpSuggestWindow": methodName = "打开电源建议窗口";break; 
            		case "Cheats": methodName = "金手指";break; 
            		case "CheckAuthorization": methodName = "检查授权";break; 
            		case "OpenSettings": methodName = "打开设置";break; 
            		case "Types": methodName = "类型";break; 
            		case "Register": methodName = "注册";break; 
            		case "ScheduleTest": methodName = "安排测试";break; 
            		case "Prep lives notification": methodName = "预科生活通知";break; 
          }
            // The reference is stored whether or not the name matched. The title is written last,
            // so it shows the mapped label when one exists and the raw name otherwise.
            _method = method;
            Title.text = methodName;
        }
    }
}
