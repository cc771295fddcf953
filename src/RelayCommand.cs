using System;
using System.Diagnostics;
using System.Windows.Input;

namespace Camel
{
    /// <summary>
    /// コマンドデリゲート
    /// </summary>
    /// <remarks>
    /// 本来は引数には CommandParameter を取るが基本的には使わない
    /// </remarks>
    /// <example>
    /// コマンドは以下のような感じで使う
    ///     	var command = new RelayCommand(_ => Trace.WriteLine("I was clicked!"));
    ///     	// リソースにあるボタンを取ってきて Command に設定
    ///     	((Button)FindResource("CommandButton")).Command = command;
    /// </example>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="execute">コマンドを実行するメソッド</param>
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="execute">コマンドを実行するメソッド</param>
        /// <param name="canExecute">コマンドの実行ができるかを判定するメソッド</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // Neither delegate is checked here. A null execute makes Execute throw.
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Subscriptions go to CommandManager.RequerySuggested, so WPF re-evaluates CanExecute
            // on its own input events. This class never raises the event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always executable.
            return canExecute == null ? true : canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
