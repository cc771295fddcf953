using System.ComponentModel;
using System.Diagnostics;

namespace Camel
{
    /// <summary>
    /// 変更検知を通知するための基底クラス
    /// </summary>
    public abstract class PropertyNotifyBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Abstract base for view models. Only derived classes can construct it.
        /// </summary>
        protected PropertyNotifyBase() { }

        /// <remarks>
        /// イベントの購読は requery(CommandManager) した方が良いのかもしれないが
        /// ObservableCollection に入れる RelayCommand は生成時に引数を与えないようにすれば
        /// .requery しなくても良さそう
        /// </remarks>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティ名を検索する (デバッグ時のみ)
        /// </summary>
        /// <param name="propertyName">ViewModel のメンバー</param>
        [Conditional("DEBUG"), DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // With the Conditional attribute, calls to this method are dropped from builds without
            // DEBUG.
            var property = TypeDescriptor.GetProperties(this)[propertyName];
        }

        /// <summary>
        /// プロパティの変更をシグナライズするモジュール
        /// </summary>
        /// <remarks>
        /// 各プロパティの中でこのメソッドを使うことによって View に通知を行う
        /// </remarks>
        /// <param name="propertyName">View に通知したい変更されたプロパティ名</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // A local copy keeps the handler from becoming null between the check and the call if
            // another thread unsubscribes.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

}
