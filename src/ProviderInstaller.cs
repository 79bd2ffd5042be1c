using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;

namespace CaoProvSAPIoTPlatform
{
    /// <summary>
    /// コンポーネントに別のインストーラを定義できるようクラスを定義します。
    /// このクラスの各インスタンスは、インストール時にコンポーネントが使用する
    /// サービスおよびプロジェクト インストーラを格納します。
    /// </summary>
    [RunInstaller(true)]
    public class ProviderInstaller : Installer
    {
        /// <remarks>
        /// 各インストールのアクティビティとロールバックのアクティビティを別のメソッドでオーバライドする場合は、
        /// 該当するメソッド内で base.BeforeInstall を呼び出すことを忘れないようにしてください。
        /// この操作を行わないと、BeforeInstall イベントが例外をスローしたときに
        /// 例外の再スローやロールバックが正しく実行されなくなります。
        /// </remarks>
        public override void Commit(IDictionary stateSaver)
        {
            // COM registration happens at commit, so a failed install leaves nothing registered.
            CaoManagedProvController.RegisterFunction(typeof(CaoManagedProvController));
        }

        /// <remarks> 
        /// 各インストールのアクティビティとロールバックのアクティビティを別のメソッドでオーバライドする場合は、
        /// 該当するメソッド内で base.BeforeInstall を呼び出すことを忘れないようにしてください。
        /// この操作を行わないと、BeforeInstall イベントが例外をスローしたときに
        /// 例外の再スローやロールバックが正しく実行されなくなります。 
        /// </remarks>
        public override void Rollback(IDictionary savedState)
        {
            // Rollback and uninstall both remove the COM registration made at commit.
            CaoManagedProvController.UnregisterFunction(typeof(CaoManagedProvController));
        }

        /// <remarks> 
        /// 各インストールのアクティビティとロールバックのアクティビティを別のメソッドでオーバライドする場合は、
        /// 該当するメソッド内で base.BeforeInstall を呼び出すことを忘れないようにしてください。
        /// この操作を行わないと、BeforeInstall イベントが例外をスローしたときに
        /// 例外の再スローやロールバックが正しく実行されなくなります。 
        /// </remarks> 
        public override void Uninstall(IDictionary savedState)
        {
            CaoManagedProvController.UnregisterFunction(typeof(CaoManagedProvController));
        }
    }
}
