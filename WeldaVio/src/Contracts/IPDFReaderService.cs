/*
 * Defines a WCF service contract for working with a reader's text. Every member is an operation
 * that clients call through a service channel. Some operations only report status, such as
 * connection, selection, cursor, or whether the text can be parsed or edited. The others read,
 * select or change text by position.
 */
using WeldaVio.Readers;
using System.ServiceModel;

namespace WeldaVio.Contracts
{
    [ServiceContract]
    public interface IPDFReaderService
    {
        [OperationContract]
        bool IsConnected();

        [OperationContract]
        int GetSelectionStart();

        [OperationContract]
        int GetSelectionEnd();

        [OperationContract]
        bool HasSelection();

        [OperationContract]
        string ReadSelection();

        [OperationContract]
        void SelectText(int startIndex, int length);

        /// <summary>
        /// SelectionBoundary has two values, Start and End, and is declared in the Readers
        /// namespace.
        /// </summary>
        [OperationContract]
        void ClearSelection(SelectionBoundary selectionBoundary);

        [OperationContract]
        string ReadFromCaret(int charactersAfter);

        [OperationContract]
        string ReadToCaret(int charactersBefore);

        [OperationContract]
        string ReadAll();

        [OperationContract]
        int GetCursorPosition();

        [OperationContract]
        void SetCursorPosition(int index);

        [OperationContract]
        void InsertText(int index, string text);

        [OperationContract]
        void ReplaceText(int startIndex, int length, string replacement);

        [OperationContract]
        bool TryParse();

        [OperationContract]
        bool CanSelect();

        [OperationContract]
        bool HasCursor();

        [OperationContract]
        bool CanEdit();
    }
}
