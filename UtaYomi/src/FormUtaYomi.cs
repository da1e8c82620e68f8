/*
 * Main window of the program: it lists the registered voices and lets the user register, modify
 * and delete them through a separate helper window, and edit the general settings. Load creates
 * the log writer, reads the shared settings object and fills the voice list. Shown then handles
 * first-launch and update-launch messages, environment logging and the periodic update check. Each
 * voice action goes through UtaYomiCommon with the helper window handle and then rebuilds the
 * sorted list, restoring the selection by VoiceID. The settings object is saved after each
 * register or modify, on OK in the settings dialog, after the update check and on close. On close
 * the helper is told to close as well.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml.Serialization;

using Elvelio;
using Elvelio.UtaYomiShared;

namespace UtaYomi
{
	public class FormUtaYomi : System.Windows.Forms.Form
	{
		/// <summary>
		/// Passed to CreateLogWriter and written into the closing log line, so both name the same
		/// component.
		/// </summary>
		const string		COMPONENT_NAME_GUI					= "GUI";
		/// <summary>
		/// Opened from the Documents folder under the executable's directory by the revision
		/// history menu item.
		/// </summary>
		const string		FILE_NAME_HISTORY					= "UtaYomi_History_JPN.txt";

		/// <summary>
		/// Opened through Process.Start by its menu item; if that fails, the string itself is shown
		/// in the error message.
		/// </summary>
		const string		URL_CONTENTS_TREE					= "http://commons.nicovideo.jp/tree/sm23168870#ChildBox";
		const string		URL_UTAYOMI_USE_SUPPORT				= "http://www.nicovideo.jp/tag/%E5%94%84%E8%A9%A0%E4%BD%BF%E7%94%A8%E6%94%AF%E6%8F%B4%E4%B8%AD";

		/// <summary>
		/// Created in Init during Load; every later logging call in this form depends on that
		/// having happened.
		/// </summary>
		LogWriter			mLogWriter;

		/// <summary>
		/// Used only by HelperCommandTraceMessage to read the text carried by incoming helper
		/// messages.
		/// </summary>
		IpcMessenger		mIpcReceiver						= new IpcMessenger( "HelperToUtaYomi", 0 );
		/// <summary>
		/// Shared state for the whole form. It is reloaded in Init, handed by reference to both
		/// editor dialogs, and replaced by the settings dialog's object on OK.
		/// </summary>
		UtaYomiSettings		mUtaYomiSettings					= new UtaYomiSettings();

		//--------------------------------------------------------------------------------
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListBox ListBoxVoices;
		private System.Windows.Forms.Label LabelNumVoices;
		private System.Windows.Forms.Button ButtonNew;
		private System.Windows.Forms.Button ButtonModify;
		private System.Windows.Forms.Button ButtonDelete;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button ButtonSettings;
		private System.Windows.Forms.Button ButtonHelp;
		private System.Windows.Forms.SaveFileDialog SaveFileDialogTmp;
		private System.Windows.Forms.ContextMenuStrip ContextMenuHelp;
		private System.Windows.Forms.ToolStripMenuItem ヘルプHToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem 唄詠で作られた動画を見るToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem 唄詠使用支援中の音源動画を見るVToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem 改訂履歴ToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem バージョン情報ToolStripMenuItem;

		/// <summary>
		/// Only builds the controls. Settings and logging are set up later, in the Load handler.
		/// </summary>
		public FormUtaYomi()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
		}

		/// <summary>
		/// These messages carry log text from the helper. The message number picks the trace level,
		/// and every message still goes on to base.WndProc.
		/// </summary>
		protected override void WndProc( ref Message oMsg )
		{
			switch( oMsg.Msg )
			{
			case 32769:
				HelperCommandTraceMessage( TraceEventType.Error, ref oMsg );
				break;

			case 32770:
				HelperCommandTraceMessage( TraceEventType.Information, ref oMsg );
				break;

			case 32771:
				HelperCommandTraceMessage( TraceEventType.Verbose, ref oMsg );
				break;

			case 32772:
				HelperCommandTraceMessage( TraceEventType.Warning, ref oMsg );
				break;
			}

			base.WndProc( ref oMsg );
		}

		/// <summary>
		/// Raises NextVoiceID until no listed voice uses it. It never lowers the value. For
		/// example, with listed IDs 3, 4 and 6 and NextVoiceID 3, the result is 5. A missing or
		/// non-numeric VoiceID makes int.Parse throw.
		/// </summary>
		private void AdjustNextVoiceID()
		{
			bool found;
			do
			{
				found = false;
				// After a match the scan starts over from the first item, because the raised value
				// may equal an ID that appeared earlier in the list.
				foreach( KeyValuePair<string,VoiceInfo> voice in ListBoxVoices.Items )
				{
					if( mUtaYomiSettings.NextVoiceID == int.Parse( voice.Value.Infos[ "VoiceID" ] ) )
					{
						found = true;
						break;
					}
				}
				if( found )
				{
					++mUtaYomiSettings.NextVoiceID;
				}
			}
			while( found );
		}

		/// <summary>
		/// Needs a selection, since SelectedVoice throws otherwise. Every exception, including the
		/// cancel below, is left to ButtonDelete_Click.
		/// </summary>
		private void DeleteVoice()
		{
			VoiceInfo voiceInfo = SelectedVoice();

			if( MessageBox.Show( voiceInfo.Infos[ "VoiceName" ] + "を抹消してもよろしいですか？", "確認", MessageBoxButtons.YesNo, MessageBoxIcon.Warning ) != DialogResult.Yes )
			{
				// An empty message marks a user cancel. The delete and modify handlers only show
				// errors whose message is not empty.
				throw new Exception( string.Empty );
			}

			// The helper deletes the voice first, so the refreshed list no longer contains it. The
			// log lines below still use the VoiceInfo held here.
			UtaYomiCommon.DeleteVoice( UtaYomiCommon.LaunchHelperIfNeeded(), voiceInfo );

			UpdateVoiceList();
			mLogWriter.ShowLogMessage( TraceEventType.Information, "唄詠音源をシステムから抹消しました：" + voiceInfo.Infos[ "VoiceName" ] );
			UtaYomiCommon.LogVoiceInfo( mLogWriter, "抹消", voiceInfo );
		}

		/// <summary>
		/// Finds the position of a VoiceID in the sorted bound list. When the ID is absent it
		/// returns Error with oIndex set to -1.
		/// </summary>
		private StatusT GetVoiceListIndex( int oVoiceID, out int oIndex )
		{
			// This is the list that UpdateVoiceList last bound, so a returned index matches the
			// displayed order.
			List<KeyValuePair<string,VoiceInfo>> voiceList = ( List<KeyValuePair<string,VoiceInfo>> )ListBoxVoices.DataSource;

			for( int i = 0; i < voiceList.Count; ++i )
			{
				// A linear search. A non-numeric VoiceID makes int.Parse throw instead of skipping
				// that item.
				if( int.Parse( voiceList[ i ].Value.Infos[ "VoiceID" ] ) == oVoiceID )
				{
					oIndex = i;
					return StatusT.Ok;
				}
			}

			oIndex = -1;

			return StatusT.Error;
		}

		/// <summary>
		/// Reads the string payload of a helper message and writes it to the log at the level
		/// WndProc chose. The fixed prefix marks the line as coming from the helper.
		/// </summary>
		private void HelperCommandTraceMessage( TraceEventType oType, ref Message oMsg )
		{
			StatusT status;
			string message;

			status = mIpcReceiver.ReceiveData( ref oMsg, out message );

			// Text that cannot be received is dropped and only the failure is logged.
			if( status != StatusT.Ok )
			{
				mLogWriter.LogMessage( TraceEventType.Error, "ヘルパーからのログを受信できませんでした。" );
				return;
			}

			mLogWriter.LogMessage( oType, "（代理ログ）" + message );
		}

		/// <summary>
		/// The log writer is created first because the rest of the form logs through it. This
		/// method always returns Ok.
		/// </summary>
		private StatusT Init()
		{
			// ログ出力系初期化
			mLogWriter = UtaYomiCommon.CreateLogWriter( COMPONENT_NAME_GUI );

			// 設定読み込み
			UtaYomiCommon.ReloadSettings( mUtaYomiSettings );

			// ウィンドウ矩形適用
			if( !mUtaYomiSettings.DesktopBounds.IsEmpty )
			{
				// Bounds are only non-empty after an earlier run saved them on close. For example,
				// a saved location of (-8, 120) is restored as (0, 120).
				Location = mUtaYomiSettings.DesktopBounds.Location;
				// Negative coordinates are clamped to 0 so that the window never starts beyond the
				// left or top screen edge. Only the location is restored, not the size.
				if( Location.X < 0 )
				{
					Location = new Point( 0, Location.Y );
				}
				if( Location.Y < 0 )
				{
					Location = new Point( Location.X, 0 );
				}
			}

			return StatusT.Ok;
		}

		/// <summary>
		/// Both helper calls use the one window handle from LaunchHelperIfNeeded. The editor's
		/// last-used gender, age and plugin are then saved.
		/// </summary>
		private void ModifyVoice( VoiceInfo oVoiceInfo )
		{
			IntPtr helperWnd;

			helperWnd = UtaYomiCommon.LaunchHelperIfNeeded();

			// Modifying means deleting and then re-registering through the same helper window. The
			// VoiceID in oVoiceInfo is kept, so the entry keeps its ID.
			UtaYomiCommon.DeleteVoice( helperWnd, oVoiceInfo );
			UtaYomiCommon.RegistVoice( helperWnd, oVoiceInfo );
			UpdateVoiceList();

			SaveUtayomiSettings( oVoiceInfo );

			mLogWriter.ShowLogMessage( TraceEventType.Information, "唄詠音源情報を修正しました：" + oVoiceInfo.Infos[ "VoiceName" ] );
			UtaYomiCommon.LogVoiceInfo( mLogWriter, "修正", oVoiceInfo );
		}

		/// <summary>
		/// Called from Shown only when the stored previous version differs from the current one.
		/// Whether the stored version is empty chooses between the first-launch text and the update
		/// text.
		/// </summary>
		private void NewVersionLaunched()
		{
			string message;
			TraceEventType messageType = TraceEventType.Information;

			if( string.IsNullOrEmpty( mUtaYomiSettings.PrevLaunchVer ) )
			{
			 	message =  "【初回起動】\n\n" +
			 				"唄詠をダウンロードしていただき、ありがとうございます。";
			}
			else
			{
				message = "【更新起動】\n\n" +
							"唄詠を更新していただき、ありがとうございます。\n" +
							"更新内容については［ヘルプ→改訂履歴］メニューをご参照ください。";
			}

			// A version string without α or β adds no warning and keeps the Information level.
			if( "Ver 7.62".IndexOf( "α" ) >= 0 )
			{
				message += "\n\nこのバージョンは開発途上のアルファバージョンです。\n使用前にヘルプをよく読み、注意してお使い下さい。";
				messageType = TraceEventType.Warning;
			}
			else if( "Ver 7.62".IndexOf( "β" ) >= 0 )
			{
				message += "\n\nこのバージョンは開発途上のベータバージョンです。\n使用前にヘルプをよく読み、注意してお使い下さい。";
				messageType = TraceEventType.Warning;
			}

			message += "\n\n唄詠を使用した動画をニコニコ動画に投稿したら、sm23168870（唄詠　簡易説明書動画）をコンテンツツリーの親にご登録いただけると、励みになり嬉しいです。\nまた、唄詠巡りをしている視聴者から閲覧されやすくなるかと思います。";
			mLogWriter.ShowLogMessage( messageType, message );

			// ZoneIdをクリア
			Common.DeleteZoneID( Path.GetDirectoryName( Application.ExecutablePath ), SearchOption.AllDirectories );

			//
			// 唄詠サブパッケージチェック
			//
			{
				TraceEventType eventType;
				string message2;
				UtaYomiCommon.CheckCompati( out eventType, out message2 );
				// Only Error results of the compatibility check are shown; any other level is
				// dropped without logging.
				if( eventType == TraceEventType.Error )
				{
					mLogWriter.ShowLogMessage( eventType, message2 );
				}
			}
		}

		/// <summary>
		/// Worked example: with NextVoiceID 3 and listed IDs 3 and 4, AdjustNextVoiceID yields 5.
		/// The voice is registered as 5, and the counter is saved as 6.
		/// </summary>
		private void RegistVoice( VoiceInfo oVoiceInfo, out int oNewID )
		{
			oNewID = 0;

			IntPtr helperWnd;

			helperWnd = UtaYomiCommon.LaunchHelperIfNeeded();

			// The list is reloaded first so that IDs registered since the last refresh are seen
			// when picking a free ID.
			UpdateVoiceList();
			AdjustNextVoiceID();
			oNewID = mUtaYomiSettings.NextVoiceID;
			// The ID is written into the VoiceInfo before the helper call, so the helper registers
			// it under that ID.
			oVoiceInfo.Infos[ "VoiceID" ] = oNewID.ToString();
			UtaYomiCommon.RegistVoice( helperWnd, oVoiceInfo );
			UpdateVoiceList();
			// Steps past the ID just used. Saving the settings below keeps the counter across
			// launches.
			++mUtaYomiSettings.NextVoiceID;

			SaveUtayomiSettings( oVoiceInfo );

			mLogWriter.ShowLogMessage( TraceEventType.Information, "唄詠音源をシステムに登録しました：" + oVoiceInfo.Infos[ "VoiceName" ] );
			UtaYomiCommon.LogVoiceInfo( mLogWriter, "新規登録", oVoiceInfo );
		}

		/// <summary>
		/// A failed save is logged and reported as Error instead of being thrown, so the register
		/// and modify flows still finish. Both callers ignore the returned status.
		/// </summary>
		private StatusT SaveUtayomiSettings( VoiceInfo oVoiceInfo )
		{
			string data;
	
			// Only the keys present in Infos overwrite the last-used values. Absent keys keep
			// their earlier values.
			if( oVoiceInfo.Infos.TryGetValue( "Gender", out data ) )
			{
				mUtaYomiSettings.LastGender = data;
			}
			if( oVoiceInfo.Infos.TryGetValue( "Age", out data ) )
			{
				mUtaYomiSettings.LastAge = data;
			}
			if( oVoiceInfo.Infos.TryGetValue( "RenderPlugin", out data ) )
			{
				mUtaYomiSettings.LastPlugin = data;
			}

			try
			{
				mUtaYomiSettings.Save();
			}
			catch( Exception e )
			{
				mLogWriter.LogMessage( TraceEventType.Error, "設定ファイルに音源情報を保存できませんでした：" + e.Message );
				return StatusT.Error;
			}

			return StatusT.Ok;
		}

		private VoiceInfo SelectedVoice()
		{
			if( ListBoxVoices.SelectedIndex < 0 )
			{
				// Throws with an empty message, which the callers treat as a silent cancel. A
				// double-click on an empty list therefore shows nothing.
				throw new Exception( string.Empty );
			}

			// Items are display-name and VoiceInfo pairs, as built by UpdateVoiceList.
			return ( ( KeyValuePair<string,VoiceInfo> )ListBoxVoices.SelectedItem ).Value;
		}

		private void SetVoiceEditorParams( FormVoiceEditor oVoiceEditor )
		{
			// The editor gets references to the live settings object and to the bound list, not
			// copies.
			oVoiceEditor.UtaYomiSettings = mUtaYomiSettings;
			oVoiceEditor.VoiceList = ( List<KeyValuePair<string,VoiceInfo>> )ListBoxVoices.DataSource;
			oVoiceEditor.LogWriter = mLogWriter;
		}

		private void UpdateButtonCompos()
		{
			// Modify and Delete are only enabled while a voice is selected.
			bool selected = ( ListBoxVoices.SelectedIndex >= 0 );
			ButtonModify.Enabled = selected;
			ButtonDelete.Enabled = selected;
		}

		/// <summary>
		/// Rebuilds the bound list from UtaYomiCommon.EnumVoices. A failure at any step before the
		/// rebinding leaves the previous list and label in place, and the error is shown.
		/// </summary>
		private void UpdateVoiceList()
		{
			try
			{
				List<KeyValuePair<string,VoiceInfo>> voiceList =  new List<KeyValuePair<string,VoiceInfo>>();
				string voiceName;

				foreach( VoiceInfo voice in UtaYomiCommon.EnumVoices() )
				{
					voiceName = voice.Infos[ "VoiceName" ];

					// Voices whose VoiceVersion is not 6 get a suffix naming their version. The
					// suffix is part of the sort key.
					if( int.Parse( voice.Infos[ "VoiceVersion" ] ) != 6 )
					{
						voiceName += "　※旧唄詠仕様（V" + voice.Infos[ "VoiceVersion" ] + "）";
					}

					voiceList.Add( new KeyValuePair<string, VoiceInfo>( voiceName, voice ) );
				}

				// The sort ignores case, so "abc" and "ABC" sort next to each other.
				voiceList.Sort( ( aLhs, aRhs ) =>
				{
					return string.Compare( aLhs.Key, aRhs.Key, true ); // 大文字小文字を区別せず比較
				} );

				if( voiceList.Count == 0 )
				{
					LabelNumVoices.Text = "音源が登録されていません。まずは「新規登録」ボタンで登録しましょう。";
				}
				else
				{
					LabelNumVoices.Text = voiceList.Count.ToString() + " 個の音源が登録されています。";
				}
				// The same text is shown in the label and written to the log.
				mLogWriter.LogMessage( TraceEventType.Information, LabelNumVoices.Text );

				// Replacing DataSource rebuilds the items. Callers restore the selection by
				// VoiceID through GetVoiceListIndex, not by position.
				ListBoxVoices.DataSource = voiceList;
				// The list shows each pair's Key, which is the display name built above.
				ListBoxVoices.DisplayMember = "Key";
				// Windows はここで先頭を選ぶが、Mono は選ばないので、同じく先頭を選ぶ。
				ListBoxVoices.SelectedIndex = ( voiceList.Count > 0 ) ? 0 : -1;
			}
			catch( Exception e )
			{
				mLogWriter.ShowLogMessage( TraceEventType.Error, "音源情報更新エラー：\n" + e.Message );
			}
		}

		//--------------------------------------------------------------------------------
		// Application event handler

		private void FormUtaYomi_Load( object sender, System.EventArgs e )
		{
			// init
			Init();

			//------------------------------

			mLogWriter.ShowLogMessage( Common.TRACE_EVENT_TYPE_LOG_ONLY, "起動しました：唄詠 " + "Ver 7.62" + " / GUI ====================" );

			// Replaces the designer's placeholder title.
			Text = "唄詠";

			mLogWriter.ShowLogMessage( Common.TRACE_EVENT_TYPE_LOG_ONLY, UtaYomiCommon.AuthInfo() );

			// This first fill runs after Init, so the log writer and settings it uses already
			// exist.
			UpdateVoiceList();

			// Modify and Delete start from the state of the first-item selection made by
			// UpdateVoiceList.
			UpdateButtonCompos();
		}

		private void ButtonNew_Click( object sender, System.EventArgs e )
		{
			try
			{
				// The dialog is disposed when this block ends, on both the OK path and the cancel
				// path.
				using( FormVoiceEditor dialog = new FormVoiceEditor() )
				{
					VoiceInfo voiceInfo = new VoiceInfo();
					int newID;
					int listIndex;

					// The fresh VoiceInfo gets its runtime entries before the editor sees it.
					UtaYomiCommon.AddRuntimeInfo( voiceInfo );
					dialog.VoiceInfo = voiceInfo;

					SetVoiceEditorParams( dialog );

					// Cancel returns before any helper call, so nothing is registered or saved.
					if( dialog.ShowDialog( this ) != DialogResult.OK )
					{
						return;
					}

					RegistVoice( dialog.VoiceInfo, out newID );

					// The new voice is selected by its ID. If the helper's list does not contain
					// it, the user is warned instead.
					if( GetVoiceListIndex( newID, out listIndex ) == StatusT.Ok )
					{
						ListBoxVoices.SelectedIndex = listIndex;
					}
					else
					{
						mLogWriter.ShowLogMessage( TraceEventType.Warning, "登録した音源の情報を読み込めません。\n唄詠サポートページの「よくある質問一覧」で対応策をご確認ください。" );
					}
				}

				UpdateButtonCompos();
			}
			catch( Exception ex )
			{
				mLogWriter.ShowLogMessage( TraceEventType.Error, "新規登録エラー：\n" + ex.Message );
			}
		}

		/// <summary>
		/// Also wired to the list's double-click in InitializeComponent. When nothing is selected,
		/// SelectedVoice's empty-message exception ends up silently in the catch.
		/// </summary>
		private void ButtonModify_Click( object sender, System.EventArgs e )
		{
			try
			{
				using( FormVoiceEditor dialog = new FormVoiceEditor() )
				{
					int listIndex;

					VoiceInfo voiceInfo = SelectedVoice();

					UtaYomiCommon.AddRuntimeInfo( voiceInfo );
					dialog.VoiceInfo = voiceInfo;

					SetVoiceEditorParams( dialog );

					if( dialog.ShowDialog( this ) != DialogResult.OK )
					{
						return;
					}

					ModifyVoice( dialog.VoiceInfo );

					int voiceID;
					// TryParse is used so that an unreadable ID only skips the reselect instead of
					// raising an error.
					if( int.TryParse( voiceInfo.Infos[ "VoiceID" ], out voiceID ) && ( GetVoiceListIndex( voiceID, out listIndex ) == StatusT.Ok ) )
					{
						ListBoxVoices.SelectedIndex = listIndex;
					}

					UpdateButtonCompos();
				}
			}
			catch( Exception ex )
			{
				if( !string.IsNullOrEmpty( ex.Message ) )
				{
					mLogWriter.ShowLogMessage( TraceEventType.Error, "修正エラー：\n" + ex.Message + "\nテキストスピーチソフトが起動している場合は終了してからやり直して下さい。" );
				}
			}
		}

		/// <summary>
		/// Runs after the window has closed. It notifies the helper, then saves the path, version
		/// and bounds that the next launch compares in Shown and restores in Init.
		/// </summary>
		private void FormUtaYomi_FormClosed( object sender, System.Windows.Forms.FormClosedEventArgs e )
		{
			//--------------------------------------------------
			// 終了処理

			// ヘルパーにコマンド送信
			IntPtr helperWnd = WindowsApi.FindWindow( null, "UtaYomiGUIHelper" );
			if( helperWnd != IntPtr.Zero )
			{
				WindowsApi.COPYDATASTRUCT_String data;

				data = new WindowsApi.COPYDATASTRUCT_String();
				// The command code travels in dwData. lpData and cbData are empty because Close
				// carries no payload.
				data.dwData = ( IntPtr )( int )HelperCommand.Close;
				data.lpData = null;
				data.cbData = 0;

				// Sends HelperCommand.Close with no payload to the helper window found by its title. If
				// no such window exists, nothing is sent.
				WindowsApi.SendMessage( helperWnd, WindowsApi.WM_COPYDATA, IntPtr.Zero, ref data );
			}

			// 現在の状態保存
			mUtaYomiSettings.PrevLaunchPath = Application.ExecutablePath;
			// Shown compares this stored version with the current one on the next launch to detect
			// first launches and updates.
			mUtaYomiSettings.PrevLaunchVer = "Ver 7.62";
			mUtaYomiSettings.DesktopBounds = DesktopBounds;
			mUtaYomiSettings.Save();

			mLogWriter.ShowLogMessage( Common.TRACE_EVENT_TYPE_LOG_ONLY, "終了しました：唄詠 " + "Ver 7.62" + " / " + COMPONENT_NAME_GUI + " --------------------" );
		}

		/// <summary>
		/// A declined confirmation and a missing selection both produce empty-message exceptions,
		/// so neither shows an error.
		/// </summary>
		private void ButtonDelete_Click( object sender, System.EventArgs e )
		{
			try
			{
				DeleteVoice();
				UpdateButtonCompos();
			}
			catch( Exception ex )
			{
				if( !string.IsNullOrEmpty( ex.Message ) )
				{
					mLogWriter.ShowLogMessage( TraceEventType.Error, "登録抹消エラー\n：" + ex.Message + "\nテキストスピーチソフトが起動している場合は終了してからやり直して下さい。" );
				}
			}
		}

		private void ButtonSettings_Click( object sender, System.EventArgs e )
		{
			try
			{
				using( FormSettingsEditor dialog = new FormSettingsEditor() )
				{
					// The selection is captured before the dialog opens, because UpdateVoiceList
					// rebuilds and re-sorts the list and positions can shift.
					VoiceInfo selectedVoice = null;
					int listIndex;

					try
					{
						// When nothing is selected, the exception is swallowed and no reselect
						// happens after the refresh.
						selectedVoice = SelectedVoice();
					}
					catch( Exception )
					{
						; // 未選択の場合は null のまま続行
					}

					dialog.LogWriter = mLogWriter;
					dialog.UtaYomiSettings = mUtaYomiSettings;

					DialogResult result = dialog.ShowDialog( this );

					// The list is refreshed even when the dialog is cancelled. The settings are
					// only replaced and saved on OK.
					UpdateVoiceList();
					if( selectedVoice != null )
					{
						int voiceID;
						if( int.TryParse( selectedVoice.Infos[ "VoiceID" ], out voiceID ) && ( GetVoiceListIndex( voiceID, out listIndex ) == StatusT.Ok ) )
						{
							ListBoxVoices.SelectedIndex = listIndex;
						}
					}
					UpdateButtonCompos();

					if( result != DialogResult.OK )
					{
						return;
					}

					// Later editor dialogs receive this new object, because they read the field
					// each time they open.
					mUtaYomiSettings = dialog.UtaYomiSettings;

					// A failure here reaches the catch below, which reports through
					// Common.ShowLogMessage instead of mLogWriter.
					mUtaYomiSettings.Save();
				}
			}
			catch( Exception ex )
			{
				if( !string.IsNullOrEmpty( ex.Message ) )
				{
					Common.ShowLogMessage( TraceEventType.Error, "設定エラー\n：" + ex.Message );
				}
			}
		}

		private void ButtonHelp_Click( object sender, System.EventArgs e )
		{
			// The menu opens at the current mouse position, not at the button.
			ContextMenuHelp.Show( Cursor.Position );
		}

		private void FormUtaYomi_Shown( object sender, System.EventArgs e )
		{
			// Shown runs after Load, so the settings read in Init are available here.
			bool isNewLaunch = false;

			//
			// 新規起動？更新起動？
			//
			isNewLaunch = ( mUtaYomiSettings.PrevLaunchVer != "Ver 7.62" );
			if( isNewLaunch )
			{
				if( string.IsNullOrEmpty( mUtaYomiSettings.PrevLaunchVer ) )
				{
					// 新規起動
					mLogWriter.ShowLogMessage( Common.TRACE_EVENT_TYPE_LOG_ONLY, "新規起動：" + "Ver 7.62" );
				}
				else
				{
					// 更新起動
					mLogWriter.ShowLogMessage( Common.TRACE_EVENT_TYPE_LOG_ONLY, "更新起動：" + mUtaYomiSettings.PrevLaunchVer + "→" + "Ver 7.62" );
				}
			}

			// 起動パスが変わっていないかどうか調べる
			bool hasLaunchPathChanged = ( string.Compare( mUtaYomiSettings.PrevLaunchPath, Application.ExecutablePath, true ) != 0 );
			// The path comparison ignores case. On a first launch the stored path is empty, so the
			// change counts but is not logged as a path change.
			if( hasLaunchPathChanged && !string.IsNullOrEmpty( mUtaYomiSettings.PrevLaunchPath ) )
			{
				mLogWriter.ShowLogMessage( Common.TRACE_EVENT_TYPE_LOG_ONLY, "パス変更起動：" + mUtaYomiSettings.PrevLaunchPath + "→" + Application.ExecutablePath );
			}

			// On a first launch both flags are set, and the environment is still logged only once.
			if( isNewLaunch || hasLaunchPathChanged )
			{
				// ログに環境情報追加
				UtaYomiCommon.LogEnvironmentInfo( mLogWriter );
			}

			//
			// 新規起動時の処理
			//
			if( isNewLaunch )
			{
				NewVersionLaunched();
			}

			//
			// RSS得られた未読情報チェック
			//
			if( mUtaYomiSettings.IsCheckRssNeeded()  )
			{
				// Only the returned status is used here; the meaning of the other arguments is
				// left to LaunchUpdater.
				StatusT status = UtaYomiCommon.LaunchUpdater( true, false, IntPtr.Zero, false, false, mLogWriter );

				// 起動成功したら最終確認日を現在にする
				if( status == StatusT.Ok )
				{
					// The date is only updated when the updater started, so a failed start is
					// retried on the next launch.
					mUtaYomiSettings.RssCheckDate = DateTime.Now.Date;
					mUtaYomiSettings.Save();
				}
			}

			//
			// .NET Framework 4.5 がインストールされていない場合はメッセージを表示して強制終了
			//
			Common.CloseIfNet45IsnotInstalled( this, "唄詠", mLogWriter );
		}

		private void ヘルプHToolStripMenuItem_Click( object sender, System.EventArgs e )
		{
			UtaYomiCommon.ShowHelp();
		}

		private void 唄詠で作られた動画を見るToolStripMenuItem_Click( object sender, System.EventArgs e )
		{
			try
			{
				// Process.Start is given the address string and hands it to the system's default
				// handler.
				Process.Start( URL_CONTENTS_TREE );
			}
			catch( Exception )
			{
				// The URL is shown so that the user can open it by hand.
				mLogWriter.ShowLogMessage( TraceEventType.Error, "動画一覧を表示できませんでした。\n" + URL_CONTENTS_TREE );
			}
		}

		private void 唄詠使用支援中の音源動画を見るVToolStripMenuItem_Click( object sender, System.EventArgs e )
		{
			try
			{
				Process.Start( URL_UTAYOMI_USE_SUPPORT );
			}
			catch( Exception )
			{
				mLogWriter.ShowLogMessage( TraceEventType.Error, "動画一覧を表示できませんでした。\n" + URL_UTAYOMI_USE_SUPPORT );
			}
		}

		private void 改訂履歴ToolStripMenuItem_Click( object sender, System.EventArgs e )
		{
			try
			{
				// The path is the executable's directory, then Documents, then the history file
				// name. The error message names only the file.
				Process.Start( Path.GetDirectoryName( Application.ExecutablePath ) + "\\Documents\\" + FILE_NAME_HISTORY );
			}
			catch( Exception )
			{
				Common.ShowLogMessage( TraceEventType.Error, "改訂履歴を表示できませんでした：\n" + FILE_NAME_HISTORY );
			}
		}

		private void バージョン情報ToolStripMenuItem_Click( object sender, System.EventArgs e )
		{
			// The about dialog is modal to this form and is disposed when it closes.
			using( FormAbout dialog = new FormAbout() )
			{
				dialog.ShowDialog( this );
			}
		}

		//--------------------------------------------------------------------------------
		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer's component container is disposed here; the controls themselves
			// are disposed by the base class.
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormUtaYomi));
			this.label1 = new System.Windows.Forms.Label();
			this.ListBoxVoices = new System.Windows.Forms.ListBox();
			this.LabelNumVoices = new System.Windows.Forms.Label();
			this.ButtonNew = new System.Windows.Forms.Button();
			this.ButtonModify = new System.Windows.Forms.Button();
			this.ButtonDelete = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.ButtonSettings = new System.Windows.Forms.Button();
			this.ButtonHelp = new System.Windows.Forms.Button();
			this.SaveFileDialogTmp = new System.Windows.Forms.SaveFileDialog();
			this.ContextMenuHelp = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.ヘルプHToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.唄詠で作られた動画を見るToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.唄詠使用支援中の音源動画を見るVToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.改訂履歴ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.バージョン情報ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ContextMenuHelp.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(346, 12);
			this.label1.TabIndex = 0;
			this.label1.Text = "テキストスピーチソフトで HANASU 際の音声として使用する UTAU 音源";
			// 
			// ListBoxVoices
			// 
			this.ListBoxVoices.FormattingEnabled = true;
			this.ListBoxVoices.ItemHeight = 12;
			this.ListBoxVoices.Location = new System.Drawing.Point(16, 40);
			this.ListBoxVoices.Name = "ListBoxVoices";
			this.ListBoxVoices.Size = new System.Drawing.Size(368, 208);
			this.ListBoxVoices.TabIndex = 1;
			this.ListBoxVoices.DoubleClick += new System.EventHandler(this.ButtonModify_Click);
			// 
			// LabelNumVoices
			// 
			this.LabelNumVoices.AutoSize = true;
			this.LabelNumVoices.Location = new System.Drawing.Point(16, 268);
			this.LabelNumVoices.Name = "LabelNumVoices";
			this.LabelNumVoices.Size = new System.Drawing.Size(0, 12);
			this.LabelNumVoices.TabIndex = 2;
			// 
			// ButtonNew
			// 
			this.ButtonNew.Location = new System.Drawing.Point(16, 292);
			this.ButtonNew.Name = "ButtonNew";
			this.ButtonNew.Size = new System.Drawing.Size(96, 28);
			this.ButtonNew.TabIndex = 3;
			this.ButtonNew.Text = "新規登録 (&N)";
			this.ButtonNew.UseVisualStyleBackColor = true;
			this.ButtonNew.Click += new System.EventHandler(this.ButtonNew_Click);
			// 
			// ButtonModify
			// 
			this.ButtonModify.Enabled = false;
			this.ButtonModify.Location = new System.Drawing.Point(176, 292);
			this.ButtonModify.Name = "ButtonModify";
			this.ButtonModify.Size = new System.Drawing.Size(96, 28);
			this.ButtonModify.TabIndex = 4;
			this.ButtonModify.Text = "修正 (&M)";
			this.ButtonModify.UseVisualStyleBackColor = true;
			this.ButtonModify.Click += new System.EventHandler(this.ButtonModify_Click);
			// 
			// ButtonDelete
			// 
			this.ButtonDelete.Location = new System.Drawing.Point(288, 292);
			this.ButtonDelete.Name = "ButtonDelete";
			this.ButtonDelete.Size = new System.Drawing.Size(96, 28);
			this.ButtonDelete.TabIndex = 5;
			this.ButtonDelete.Text = "登録抹消 (&D)";
			this.ButtonDelete.UseVisualStyleBackColor = true;
			this.ButtonDelete.Click += new System.EventHandler(this.ButtonDelete_Click);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel1.Location = new System.Drawing.Point(0, 336);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(401, 4);
			this.panel1.TabIndex = 6;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(16, 356);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(109, 12);
			this.label2.TabIndex = 7;
			this.label2.Text = "唄詠の全般的な設定";
			// 
			// ButtonSettings
			// 
			this.ButtonSettings.Location = new System.Drawing.Point(16, 380);
			this.ButtonSettings.Name = "ButtonSettings";
			this.ButtonSettings.Size = new System.Drawing.Size(96, 28);
			this.ButtonSettings.TabIndex = 8;
			this.ButtonSettings.Text = "設定 (&S)";
			this.ButtonSettings.UseVisualStyleBackColor = true;
			this.ButtonSettings.Click += new System.EventHandler(this.ButtonSettings_Click);
			// 
			// ButtonHelp
			// 
			this.ButtonHelp.Location = new System.Drawing.Point(288, 380);
			this.ButtonHelp.Name = "ButtonHelp";
			this.ButtonHelp.Size = new System.Drawing.Size(96, 28);
			this.ButtonHelp.TabIndex = 9;
			this.ButtonHelp.Text = "ヘルプ (&H)";
			this.ButtonHelp.UseVisualStyleBackColor = true;
			this.ButtonHelp.Click += new System.EventHandler(this.ButtonHelp_Click);
			// 
			// SaveFileDialogTmp
			// 
			this.SaveFileDialogTmp.FileName = "TempExport.zip";
			this.SaveFileDialogTmp.Filter = "圧縮ファイル (*.zip)|*.zip|すべてのファイル (*.*)|*.*";
			// 
			// ContextMenuHelp
			// 
			this.ContextMenuHelp.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ヘルプHToolStripMenuItem,
            this.toolStripSeparator1,
            this.唄詠で作られた動画を見るToolStripMenuItem,
            this.唄詠使用支援中の音源動画を見るVToolStripMenuItem,
            this.toolStripSeparator2,
            this.改訂履歴ToolStripMenuItem,
            this.バージョン情報ToolStripMenuItem});
			this.ContextMenuHelp.Name = "ContextMenuHelp";
			this.ContextMenuHelp.Size = new System.Drawing.Size(265, 148);
			// 
			// ヘルプHToolStripMenuItem
			// 
			this.ヘルプHToolStripMenuItem.Name = "ヘルプHToolStripMenuItem";
			this.ヘルプHToolStripMenuItem.Size = new System.Drawing.Size(264, 22);
			this.ヘルプHToolStripMenuItem.Text = "ヘルプ (&H)";
			this.ヘルプHToolStripMenuItem.Click += new System.EventHandler(this.ヘルプHToolStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(261, 6);
			// 
			// 唄詠で作られた動画を見るToolStripMenuItem
			// 
			this.唄詠で作られた動画を見るToolStripMenuItem.Name = "唄詠で作られた動画を見るToolStripMenuItem";
			this.唄詠で作られた動画を見るToolStripMenuItem.Size = new System.Drawing.Size(264, 22);
			this.唄詠で作られた動画を見るToolStripMenuItem.Text = "唄詠で作られた動画を見る (&M)";
			this.唄詠で作られた動画を見るToolStripMenuItem.Click += new System.EventHandler(this.唄詠で作られた動画を見るToolStripMenuItem_Click);
			// 
			// 唄詠使用支援中の音源動画を見るVToolStripMenuItem
			// 
			this.唄詠使用支援中の音源動画を見るVToolStripMenuItem.Name = "唄詠使用支援中の音源動画を見るVToolStripMenuItem";
			this.唄詠使用支援中の音源動画を見るVToolStripMenuItem.Size = new System.Drawing.Size(264, 22);
			this.唄詠使用支援中の音源動画を見るVToolStripMenuItem.Text = "唄詠使用支援中の音源動画を見る (&V)";
			this.唄詠使用支援中の音源動画を見るVToolStripMenuItem.Click += new System.EventHandler(this.唄詠使用支援中の音源動画を見るVToolStripMenuItem_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(261, 6);
			// 
			// 改訂履歴ToolStripMenuItem
			// 
			this.改訂履歴ToolStripMenuItem.Name = "改訂履歴ToolStripMenuItem";
			this.改訂履歴ToolStripMenuItem.Size = new System.Drawing.Size(264, 22);
			this.改訂履歴ToolStripMenuItem.Text = "改訂履歴 (&U)";
			this.改訂履歴ToolStripMenuItem.Click += new System.EventHandler(this.改訂履歴ToolStripMenuItem_Click);
			// 
			// バージョン情報ToolStripMenuItem
			// 
			this.バージョン情報ToolStripMenuItem.Name = "バージョン情報ToolStripMenuItem";
			this.バージョン情報ToolStripMenuItem.Size = new System.Drawing.Size(264, 22);
			this.バージョン情報ToolStripMenuItem.Text = "バージョン情報 (&A)";
			this.バージョン情報ToolStripMenuItem.Click += new System.EventHandler(this.バージョン情報ToolStripMenuItem_Click);
			// 
			// FormUtaYomi
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(400, 424);
			this.Controls.Add(this.ButtonHelp);
			this.Controls.Add(this.ButtonSettings);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.ButtonDelete);
			this.Controls.Add(this.ButtonModify);
			this.Controls.Add(this.ButtonNew);
			this.Controls.Add(this.LabelNumVoices);
			this.Controls.Add(this.ListBoxVoices);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "FormUtaYomi";
			this.Text = "FormUtaYomi";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormUtaYomi_FormClosed);
			this.Load += new System.EventHandler(this.FormUtaYomi_Load);
			this.Shown += new System.EventHandler(this.FormUtaYomi_Shown);
			this.ContextMenuHelp.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

	}
}
