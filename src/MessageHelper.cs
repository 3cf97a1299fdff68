/*
 * Builds HMI messages, dialogs and log entries through one shared static model, and posts some of
 * them. Each Create method passes "HMI" twice, the enum value as the number and the enum name as
 * the key text, and differs only in the message type or the factory it calls. The Send methods
 * wrap a Create call and add the result to the model's message list.
 */
using BelneVel.KRCModel;
using BelneVel.KRCModel.Messages;
using BelneVel.KRCModel.LogBook;

namespace BelneVel.HMI
{
   /// <summary>
   /// Helper class to provide message functionality.
   /// </summary>
   internal sealed class MessageHelper
   {
      #region Variables
      /// <summary>
      /// Every method dereferences this field, so it must be assigned before any call; while it is
      /// null, calls throw NullReferenceException.
      /// </summary>
      internal static IKRCModel krcModel = null;
      #endregion

      #region Methods
      #region CreateInfo
      internal static BelneVel.KRCModel.Messages.MessageData CreateInfo( Messages id, params string[] parameter )
      {
         return krcModel.Messages.CreateMessage(
            MessageData.MessageTypes.MsgInfo,
            "HMI",
            (int)id,
            "HMI",
            id.ToString(),
            parameter
         );
      }
      #endregion

      #region CreateState
      internal static BelneVel.KRCModel.Messages.MessageData CreateState( Messages id, params string[] parameter )
      {
         return krcModel.Messages.CreateMessage(
            MessageData.MessageTypes.MsgState,
            "HMI",
            (int)id,
            "HMI",
            id.ToString(),
            parameter
         );
      }
      #endregion

      #region CreateQuitt
      /// <summary>
      /// Creates a message of type MsgOk, unlike the info and state variants.
      /// </summary>
      internal static BelneVel.KRCModel.Messages.MessageData CreateQuitt( Messages id, params string[] parameter )
      {
         return krcModel.Messages.CreateMessage(
            MessageData.MessageTypes.MsgOk,
            "HMI",
            (int)id,
            "HMI",
            id.ToString(),
            parameter
         );
      }
      #endregion

      #region CreateDialog
      internal static BelneVel.KRCModel.Messages.DialogData CreateDialog( DialogMessages id, params string[] answers )
      {
         return krcModel.Messages.CreateDialog(
            "HMI",
            (int)id,
            "HMI",
            id.ToString(),
            answers
         );
      }
      #endregion

      #region CreateLog
      /// <summary>
      /// The enum value is cast to uint, so a negative value wraps, for example -1 becomes
      /// 4294967295.
      /// </summary>
      internal static BelneVel.KRCModel.LogBook.LogData CreateLog( LogMessages id, params string[] parameter )
      {
         return krcModel.LogBook.CreateLog(
            LogData.LogClasses.CL_Info,
            LogData.LogTypes.LT_HMI,
            "HMI",
            (uint)id,
            "HMI",
            id.ToString(),
            parameter
         );
      }
      #endregion

      #region SendInfo
      internal static void SendInfo( Messages id, params string[] parameter )
      {
         // The value returned by Add is discarded here, while SendState returns it.
         krcModel.Messages.Add( CreateInfo( id, parameter ) );
      }
      #endregion

      #region SendState
      internal static BelneVel.KRCModel.Messages.MessageData SendState( Messages id, params string[] parameter )
      {
         return krcModel.Messages.Add( CreateState( id, parameter ) );
      }
      #endregion
      #endregion
   }
}
