using System.Windows.Forms;
namespace VAPSeirialChanger
{
    /// <summary>
    /// Wraps MessageBox so every dialog shares this tool's caption.
    /// </summary>
    class VAPMessageBox
    {
        ///<summary>
        ///VAP シリアル番号変更ツール メッセージボックス
        ///</summary>
        ///<param name="text">メッセージ</param>
        ///<param name="caption">タイトルバー</param>
        ///<param name="buttons">MessageBoxButtons</param>
        ///<param name="icon">MessageBoxIcon</param>
        ///<returns>クリックされたボタン（MessageBoxButtonsで示した通りが返ってくるわけではない、OKボタンはDialogResult.OK）</returns>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }

        /// <summary>
        /// VAP シリアル番号変更ツール メッセージボックス
        /// </summary>
        /// <param name="text">メッセージ</param>
        /// <param name="buttons">MessageBoxButtons</param>
        /// <param name="icon">MessageBoxIcon</param>
        /// <returns>クリックされたボタン（MessageBoxButtonsで示した通りが返ってくるわけではない、OKボタンはDialogResult.OK）</returns>
        public static DialogResult Show(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return VAPMessageBox.Show(text, "シリアルID変更ツール", buttons, icon);
        }

        /// <summary>
        /// VAP シリアル番号変更ツール メッセージボックス
        /// </summary>
        /// <param name="text">メッセージ</param>
        /// <param name="buttons">MessageBoxButtons</param>
        /// <returns>クリックされたボタン（MessageBoxButtonsで示した通りが返ってくるわけではない、OKボタンはDialogResult.OK）</returns>
        public static DialogResult Show(string text, MessageBoxButtons buttons)
        {
            // Defaults to the Hand icon, used for error messages.
            return VAPMessageBox.Show(text, "シリアルID変更ツール", buttons, MessageBoxIcon.Hand);
        }

    }
}
