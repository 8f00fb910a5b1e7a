/*
 * Offers Undo and Cancel commands that only invoke the OnUndo and OnCancel delegates. The owner
 * must set those delegates before either button is clicked.
 */
using System;
using System.Windows.Input;
using RenteRen.Libs;

namespace RenteRen.ViewModels
{
    public class NumberingSelectionOptionsViewModel : BaseViewModel
    {
        public Action OnUndo;
        public Action OnCancel;

        RelayCommand _clickUndo;
        public void UndoAction(object param)
        {
            OnUndo();
        }
        /// <summary>
        /// Created on first read and then cached, so every read returns the same command.
        /// </summary>
        public ICommand ClickUndo { get => _clickUndo ?? (_clickUndo = new RelayCommand(UndoAction)); }


        RelayCommand _clickCancel;
        public void CancelAction(object param)
        {
            OnCancel();
        }
        public ICommand ClickCancel { get => _clickCancel ?? (_clickCancel = new RelayCommand(CancelAction)); }
    }
}
