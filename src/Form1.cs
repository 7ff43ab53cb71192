/*
 * Receives messages over UDP or TCP on a chosen port, stamps each one with the local time, appends
 * it to a log file the user picks, and shows it in the read-only text box. Get Start checks the
 * address and port, locks the inputs, pings the target unless View All is set, opens the log in
 * append mode, and starts one worker thread running RecUdpData or RecTcpData. The UI thread and
 * the worker share the socket, stream and writer fields. Stop and form closing close the socket
 * first so the blocked receive returns, then abort and join the worker. Workers reach the text box
 * only through Invoke with the ShowTextOut delegate bound to TextOut.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Globalization;
using System.IO;
using System.Threading;

namespace GCSDK {								//名前空間①

    /// <summary>
    /// Form1 の概要の説明です。
    /// </summary>
    public class Form1 : System.Windows.Forms.Form { //クラス①

        /// <summary>
        /// Listening port for both workers, read from Tb_Port in the constructor and again on every
        /// start.
        /// </summary>
        private int m_rport;						//int型変数m_rportの宣言
        private String m_destip;					//String型変数m_destipの宣言
        /// <summary>
        /// The single worker thread. It is null while idle, set by Get Start and cleared again by
        /// Stop.
        /// </summary>
        private Thread m_th = null;					//スレッドの宣言と初期化
        /// <summary>
        /// Log opened by Get Start. The worker wraps it in m_stwriter and sets this field to null
        /// when it exits, so a non-null value here means the file may still be open.
        /// </summary>
        private FileStream m_fstream = null;		//FileStream型のインスタンスの宣言と初期化
        private StreamWriter m_stwriter = null;		//StreamWriter型のインスタンスの宣言と初期化
        /// <summary>
        /// The socket fields are shared so that Stop and FormClose, on the UI thread, can close
        /// them and end a Receive or Accept that is blocking the worker.
        /// </summary>
        private UdpClient m_udpclient = null;		//UdpClient型のインスタンスの宣言と初期化
        private TcpClient m_tcpclient = null;		//TcpClient型のインスタンスの宣言と初期化
        private TcpListener m_tcplistener = null;	//TcpListener型のインスタンスの宣言と初期化
        /// <summary>
        /// Target address. In UDP mode without View All, only data datagrams from this sender are
        /// logged.
        /// </summary>
        private IPAddress ipaddr;					//IPAddress型の変数ipaddrの宣言
        private NetworkStream m_ntstream = null;	//NetworkStream型のインスタンスの宣言と初期化
        /// <summary>
        /// Copy of chkViewAll that the worker reads instead of the control. When true, the ping is
        /// skipped and UDP accepts any sender.
        /// </summary>
        private bool m_viewall;						//bool型の変数m_viewallの宣言

        #region 自動生成コード(いじり禁止)
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button b_gcstart;
        private System.Windows.Forms.Button b_gcstop;
        private System.Windows.Forms.Label l_apaddr;
        private System.Windows.Forms.TextBox t_addr4;
        private System.Windows.Forms.TextBox t_addr1;
        private System.Windows.Forms.TextBox t_addr2;
        private System.Windows.Forms.TextBox t_addr3;
        private System.Windows.Forms.TextBox Tb_Generic;
        private System.Windows.Forms.Label TextLabel;
        private System.Windows.Forms.Label l_Port;
        private System.Windows.Forms.TextBox Tb_Port;
        private System.Windows.Forms.Label l_Protocol;
        private System.Windows.Forms.ComboBox Cb_Protocol;
        private System.Windows.Forms.CheckBox chkViewAll;
        #endregion							//自動生成コードの範囲
        #region コンストラクタ
        //フォームの起動時のみに1度呼ばれる
        public Form1()													//コンストラクタの定義
        {
            // Must run first, because the lines below read Tb_Port and chkViewAll, which it
            // creates. The designer default port text "1234" gives m_rport 1234.
            InitializeComponent();

            //フォームの枠固定
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;

            m_rport = int.Parse(Tb_Port.Text);							//テキストボックスPortの文字列をint型に変換しm_rportに参照渡し
            m_viewall = chkViewAll.Checked;								//チェックボックスViewAllの値をbool型に変換しm_viewallに参照渡し
            // Item 0 in the designer list is "UDP", so UDP is the default protocol.
            Cb_Protocol.SelectedIndex = 0;								//コンボボックスにデフォルトで表示される値(プロトコル)
        }
        #endregion
        #region Getボタンが押下された時に実行するコードを記述
        /// <summary>
        /// Performs its steps in a fixed order: address, port, input lock, optional ping, save
        /// dialog, worker thread. Every failure after the lock re-enables the same eight controls
        /// before returning.
        /// </summary>
        private void b_gcstart_Click(object sender, System.EventArgs e)	//受信開始ボタン(GET_START)押下時の処理
        {																//IPのチェック
            #region
            // CheckIPaddr rejects a field that is empty or not a number from 0 to 255, so the
            // conversions below do not fail.
            if (!CheckIPaddr()) {
                MessageBox.Show("IP Address incorrect");
                return;
            }
            #endregion
            #region 変数設定
            //ポート番号チェック
            int port;
            // TryParse plus the range test rejects empty or overlong text. Example: "70000" parses
            // but fails port > 65535, and the field's MaxLength of 6 lets up to 999999 be typed.
            if (!int.TryParse(Tb_Port.Text, out port) || port < 0 || port > 65535) {
                MessageBox.Show("Port number incorrect");
                return;
            } else {

                //入力したIPアドレスと受信プロトコルを直したら、それぞれの値を更新
                b_gcstart.Enabled = false;								//GetStartボタンを押下出来ない状態にする
                // The inputs stay disabled through the ping and the modal save dialog, and remain
                // so while the worker runs.
                t_addr1.Enabled = false;								//IPアドレス入力画面1を入力出来ない状態にする
                t_addr2.Enabled = false;								//IPアドレス入力画面2を入力出来ない状態にする
                t_addr3.Enabled = false;								//IPアドレス入力画面3を入力出来ない状態にする
                t_addr4.Enabled = false;								//IPアドレス入力画面4を入力出来ない状態にする
                Tb_Port.Enabled = false;								//ポート番号入力画面を入力出来ない状態にする
                Cb_Protocol.Enabled = false;							//プロトコルを選択出来ない状態にする
                chkViewAll.Enabled = false;								//ViewAllを選択出来ない状態にする
                
                //t_addr1～t_addr4の数値を"."で区切って足し
                //その値を変数m_destipに参照渡し
                // Each field goes through int.Parse, so a leading zero such as "010" stays decimal.
                m_destip = int.Parse(t_addr1.Text) + "." + int.Parse(t_addr2.Text) + "." + int.Parse(t_addr3.Text) + "." + int.Parse(t_addr4.Text);

                //与えられたIP文字列表記を IPAddress のインスタンスに変換
                ipaddr = IPAddress.Parse(m_destip);

                //ポート番号の文字列をint型に変換
                m_rport = int.Parse(Tb_Port.Text);
            }
            #endregion
            #region IP入力直後処理()
            //チェックボックス「ALL」が空白か確認
            if (!m_viewall) {											//ユーザーがALLの横にチェックを入れていないか
                #region Ping中判定
                //ping処理
                Ping ping = new Ping();									//pingを送信する為のインスタンスの宣言
                // The 11 ASCII bytes of this text become the ping payload.
                String data = "ConnectText";							//文字列"ConnectText"を送信する為dataに参照渡し
                byte[] sendBytes =										//バイト配列sendBytesを宣言と共に
                System.Text.Encoding.ASCII.GetBytes(data);				//ENODING.ASCII.GetBytesメソッドにアスキーの文字列"ConnectText"渡しパケットデータ表現としてsendBytesに参照渡し

                //IP Ping送信
                IPStatus status;
                try {
                    // Sends one echo request to ipaddr and waits at most 1000 ms for the reply.
                    status = ping.Send(ipaddr, 1000, sendBytes).Status;	//pingを送信し応答を確認(タイムアウト1000ms)
                } catch (Exception) {
                    // Without a network Send throws instead of answering; that counts as no reply.
                    status = IPStatus.Unknown;
                }
                // This whole block is skipped when View All is checked, so then the target need
                // not answer.
                if (status != IPStatus.Success) {
                    // A failed, timed-out (1000 ms) or impossible ping undoes the locking above so
                    // the user can correct the address.
                    MessageBox.Show("Can't find Target Machine", "Error");//メッセージボックスのエラーを表示
                    //以下確認が取れなかった場合GetStartボタンを押下出来る状態にする
                    b_gcstart.Enabled = true;
                    t_addr1.Enabled = true;
                    t_addr2.Enabled = true;
                    t_addr3.Enabled = true;
                    t_addr4.Enabled = true;
                    Tb_Port.Enabled = true;
                    Cb_Protocol.Enabled = true;
                    chkViewAll.Enabled = true;
                    return;
                }
                #endregion
            }									//チェックボックスallにチェックが入っていない場合のif文終わり
            #endregion
            #region ダイアログ
            //保存ダイアログ
            SaveFileDialog dialog; 
            // The dialog opens in the program's startup folder. AddExtension appends ".log" when
            // the typed name has no extension.
            dialog = new SaveFileDialog();
            dialog.AddExtension = true;				//拡張子がないときに付け足すかどうかの設定
            dialog.Filter = "Log File (*.log)|*.log";//Filterによってダイアログボックスに表示されるファイルの種類とそのファイル
            dialog.InitialDirectory = Application.StartupPath;//ダイアログボックスを表示をするディレクトリ
            if (dialog.ShowDialog() == DialogResult.OK) {			//Dialog.showDialogメソッドでダイアログボックスを表示し、その結果がOKか判断
                // Append mode requires FileAccess.Write; an existing log is extended, not
                // truncated. The worker closes it, or Stop does once the worker has ended.
                m_fstream =
                new FileStream(dialog.FileName, FileMode.Append, FileAccess.Write);//選択したファイルを追記モードで開く
            }
            else {										//一致しない場合
                //GetStartボタンを押下出来る状態にする
                b_gcstart.Enabled = true;
                // Cancelling the dialog leaves no file open, so only the control lock needs to be
                // undone.
                t_addr1.Enabled = true;
                t_addr2.Enabled = true;
                t_addr3.Enabled = true;
                t_addr4.Enabled = true;
                Tb_Port.Enabled = true;
                Cb_Protocol.Enabled = true;
                chkViewAll.Enabled = true;
                return;
            }
            #endregion
            #region スレッド処理
            //スレッドの開始（接続プロトコル判別により実行方法を変える）
            if (Cb_Protocol.Text == "UDP") {
                // Any protocol text other than "UDP" starts the TCP worker. Cb_Protocol is locked
                // while running, so Stop later takes the same branch.
                m_th = new Thread(new ThreadStart(RecUdpData));
                m_th.Start();
            } else {
                m_th = new Thread(new ThreadStart(RecTcpData));
                m_th.Start();
            }
            //StopButtonを押下可能にする
            b_gcstop.Enabled = true;
            #endregion
        }
        #endregion
        #region Stopボタンが押下された時に実行するコードを記述
        /// <summary>
        /// Tears down in a fixed order: socket first, then the thread, then the log. Closing the
        /// socket makes the worker's blocking call throw, so Join can return. The branch follows
        /// Cb_Protocol, which stayed locked during the run.
        /// </summary>
        private void b_gcstop_Click(object sender, System.EventArgs e)	//GettStopボタンが押下された時に実行する
        {

            #region 初期化(Stopボタンを押した時の)
            //接続プロトコル判別により実行方法を変える
            if (Cb_Protocol.Text == "UDP") {							//以下コード
                
                //UdpClient型のインスタンスm_udpclientがnullではないか?
                if (m_udpclient != null) {
                    // Closing the UdpClient ends a pending Receive with an exception, which the
                    // worker's general catch handles.
                    m_udpclient.Close();
                    m_udpclient = null;
                }
                
                //m_thが初期化されているか?
                if (m_th != null) {
                    //スレッドの中断要求
                    m_th.Abort();
                    //スレッドが正常に解放されるまで待機する
                    m_th.Join();
                    //m_thをnullにする
                    m_th = null;
                }

            } else {									//UDP以外(TCP)以下コード
                
                //m_tcplistenerがnullではないか?
                if (m_tcplistener != null) {
                    // Stopping the listener ends a pending AcceptTcpClient in the same way.
                    m_tcplistener.Stop();
                    m_tcplistener = null;
                }

                //m_tcpclientがnullではないか?
                if (m_tcpclient != null) {
                    m_tcpclient.Close();
                    m_tcpclient = null;
                }

                //m_ntstreamがnullではないか?
                if (m_ntstream != null) {
                    m_ntstream.Close();
                    m_ntstream = null;
                }

                //m_thがnullではないか?
                if (m_th != null) {
                    //スレッドの中断要求
                    m_th.Abort();
                    //スレッドが正常に解放されるまで待機する
                    m_th.Join();
                    //m_thをnullにする
                    m_th = null;
                }
            }
            // Abort can land before the worker's handlers close the log, so it is closed here too.
            if (m_fstream != null) {
                m_fstream.Close();
                m_fstream = null;
            }

            //テキスト入力欄に文字列を出力
            TextOut("Event Code Get Stop");

            // ポート番号、受信方式、IPアドレスのロックを解除してStopを押せないロックをかける
            b_gcstop.Enabled = false;
            b_gcstart.Enabled = true;
            // The address fields stay disabled while View All is checked, the same rule
            // chkViewAll_CheckedChanged applies.
            if (chkViewAll.Checked) {									//ViewAllにチェックが入っているか判定
                t_addr1.Enabled = false;
                t_addr2.Enabled = false;
                t_addr3.Enabled = false;
                t_addr4.Enabled = false;
            } else {
                t_addr1.Enabled = true;
                t_addr2.Enabled = true;
                t_addr3.Enabled = true;
                t_addr4.Enabled = true;
            }
            Tb_Port.Enabled = true;
            Cb_Protocol.Enabled = true;
            chkViewAll.Enabled = true;
            #endregion
        }

        
        #endregion
        #region 通信データ受信
		/// <summary>
		/// Binds a UdpClient to m_rport and wraps the log in an ASCII writer, then loops until an
		/// exception ends it. A datagram whose text contains "GC" marks a header: the next datagram
		/// is read as the data and logged. A repeat of the same data within the same clock second
		/// is dropped. Both catch handlers close the writer, which closes the file as well.
		/// </summary>
		private void RecUdpData()										//受信データの受信を処理する
        {
			String rdata = null;										//受信データを参照渡しする変数の宣言と初期化
			String pastdata = null;										//過去に受信したデータを参照渡しする変数の宣言と初期化
            String rdatestr = null;										//時間を参照渡しする変数の宣言と初期化

            DateTime rdate, pastdate;

            // pastdate starts at the default DateTime and pastdata at null. String.Compare ranks
            // any string above null, so the first data is never taken for a repeat.
            pastdate = new DateTime();									//過去の時間の宣言と初期化
            // A placeholder; each Receive overwrites it with the sender's endpoint.
            var RemoteEP = new IPEndPoint(IPAddress.Any, 0);				//送信元エンドポイントの宣言と初期化
            // TextOut touches a control, so the worker calls it only through Invoke with this
            // delegate.
            ShowTextOut textdelegate = new ShowTextOut(TextOut);

            //指定したポートで受信開始
            try {
                // Binding throws SocketException when the port cannot be used, for example when it
                // is already taken.
                m_udpclient = new UdpClient(m_rport);
            } catch (SocketException) {
                if (m_udpclient != null) m_udpclient.Close();
                // The file opened by Get Start is closed here and the field cleared, so Stop finds
                // nothing left to close.
                m_fstream.Close();
                m_fstream = null;
                MessageBox.Show("Port error. Change port.");
                // Invoke blocks until the UI thread has run TextOut.
                this.Invoke(textdelegate, "Get Start Failed. Try Again.");
                return;
            }

            //m_stwriterにfstreamオブジェクトとエンコード方法アスキーで参照渡し
            try {
                // With ASCII encoding, any character above 127 is written as '?'.
                m_stwriter = new StreamWriter(m_fstream, Encoding.ASCII);
                this.Invoke(textdelegate, "Event Code Get Start");		//指定したデリゲートに送り指定したメソッドに渡す

                //受信ループ開始(GC受信はGCから始められてると仮定して)
                while (true) {
                    Byte[] recbuf;										//受信バッファ

                    // Receive blocks until a datagram arrives, returns an array sized to it and
                    // overwrites RemoteEP with the sender's endpoint.
                    recbuf = m_udpclient.Receive(ref RemoteEP);			//データを受信し送信元をRemoteEPに格納する

                    // Bytes above 127 decode to '?'.
                    String rtext = Encoding.ASCII.GetString(recbuf);		//rtext変数に参照渡し

                    rdate = System.DateTime.Now;						//現在時刻を取得
                    // Format "F" with invariant info gives the full date and long time, so stamps
                    // resolve to whole seconds, the same unit the repeat check compares.
                    rdatestr = rdate.ToString("F", DateTimeFormatInfo.InvariantInfo);//変数rdatestrに指定文字列（日付）参照渡し

                    //もし受信したrtext変数に"GC"部分文字列が含まれているか判定
                    if (rtext.Contains("GC")) {
                        // The data is the datagram that follows the header. RemoteEP now holds
                        // that datagram's sender, and the filter below tests it.
                        recbuf = m_udpclient.Receive(ref RemoteEP);

                        //チェックボックスallがチェックを入れられているか判定
                        if (m_viewall) {
                            rdata = Encoding.ASCII.GetString(recbuf);
                            
                            //同じ秒に同じデータを受信した場合は重複として読み飛ばす
                            if(rdate.Hour==pastdate.Hour && rdate.Minute== pastdate.Minute && rdate.Second == pastdate.Second) {
                                // Only hour, minute and second are compared. Example: the same
                                // data at 12:00:05 twice logs once, while at 12:00:05 and 12:00:06
                                // it logs twice.
                                if (String.Compare(rdata, pastdata) ==0) { 
                                    continue;							//次の受信へ進む
                                }
                            }
                            // Each entry is written as "[stamp]:data" and flushed at once, so it
                            // is in the file even if the thread is aborted later.
                            m_stwriter.Write("[" + rdatestr + "]" + ":");
                            m_stwriter.WriteLine(rdata);
                            m_stwriter.Flush();

                            this.Invoke(textdelegate,
                                "[" + rdatestr + "]" + ":" + rdata);		//指定したデリゲートに送り指定したメソッドに渡す

                            // Updated only after an entry is logged; a skipped repeat leaves both
                            // values as they were.
                            pastdate = rdate;							//rdate変数をpastdate変数に参照渡し
                            pastdata = rdata;							//rdata変数をpastdata変数に参照渡し
                        } else {
                            // In filtered mode, data from any other sender is ignored, and its
                            // header has already been consumed.
                            if (RemoteEP.Address.Equals(ipaddr)) {

                                rdata = Encoding.ASCII.GetString(recbuf);
                                
                                if (rdate.Hour == pastdate.Hour && rdate.Minute == pastdate.Minute && rdate.Second == pastdate.Second){
                                    if (String.Compare(rdata, pastdata) == 0){
                                        continue;
                                    }
                                }
                                m_stwriter.Write("[" + rdatestr + "]" + ":");
                                m_stwriter.WriteLine(rdata);
                                m_stwriter.Flush();

                                this.Invoke(textdelegate,
                                    "[" + rdatestr + "]" + ":" + rdata);		//指定したデリゲートに送り指定したメソッドに渡す

                                pastdate = rdate;
                                pastdata = rdata;
                            }
                        }
                    }
                }
            } catch (ThreadAbortException) {
                // Closing the writer also closes m_fstream. Clearing the field tells Stop and
                // FormClose that nothing is left to close.
                m_stwriter.Close();
                m_fstream = null;
            } catch (Exception) {
                // Any other exception, such as the one from a closed socket, ends the worker the
                // same way.
                m_stwriter.Close();
                m_fstream = null;
            }
        }
        #endregion
        #region 通信データ受信
        /// <summary>
        /// Listens on m_rport on all local addresses and accepts one connection at a time. It reads
        /// each connection until no more bytes are buffered, logs the text if it contains "RLS" or
        /// "PIE", then closes that connection. Exceptions end the loop and close the log.
        /// </summary>
        private void RecTcpData()										//受信データの受信を処理するメソッド
        {
			String rdatestr = null;										//時間を参照渡しする変数の宣言と初期化

            // Created before the listener starts, so every catch handler below closes it.
            m_stwriter = new StreamWriter(m_fstream, Encoding.ASCII);	//m_stwriterにインスタンスの宣言でm_fstreamの参照渡し

   			DateTime rdate;												//時間の宣言

            ShowTextOut textdelegate = new ShowTextOut(TextOut);			//デリゲートの宣言

            //指定したポートで受信開始
            try {
				// IPAddress.Any accepts connections on every local interface; m_destip and ipaddr
				// play no part in TCP mode.
				m_tcplistener = new TcpListener(IPAddress.Any, m_rport);//指定ポートで待ち受けるリスナーを生成
                m_tcplistener.Start();									//接続要求の待ち受けを開始させるメソッド
            }
			catch(SocketException e1) {
				// Only a port already in use is reported. Any other socket error returns silently
				// after closing the log.
				if(e1.SocketErrorCode == SocketError.AddressAlreadyInUse) {
                    MessageBox.Show("Port error. Change port.");
                    this.Invoke(textdelegate, "Get Start Failed. Try Again.");
                }
                m_stwriter.Close();
                m_fstream = null;
                return;
            }

            // Reported only once the listener has started, so the message means the port is open.
            this.Invoke(textdelegate, "Event Code Get Start");			//指定したデリゲートに送り指定したメソッドに渡す

            try {
				//受信ループ開始
				while(true) {											//無限ループ
                    //受信開始
                    m_tcpclient = m_tcplistener.AcceptTcpClient();		//接続要求を受け付ける

                    m_ntstream = m_tcpclient.GetStream();				//接続先とのストリームを取得
                    // Read in 30-byte chunks. Example: 75 bytes already buffered are read as 30,
                    // 30 and 15, and DataAvailable is then false.
                    Byte[] ByteGetData = new byte[30];					//バイト型の配列の参照渡し
                    int readlen;
                    String strGetData = "";

                    //データがある間ストリームからByteGetDataに読み込む
					do {
						// Each Read fills the same 30-byte buffer from offset 0; the bytes it gave
						// are appended, so the text checked below is the whole message.
						readlen = m_ntstream.Read(ByteGetData, 0, ByteGetData.Length);
						// Only readlen bytes are decoded, so stale bytes left from a longer
						// earlier read are never appended.
						strGetData += Encoding.ASCII.GetString(ByteGetData, 0, readlen);
					}while(m_ntstream.DataAvailable);			//処理継続

                    rdate = System.DateTime.Now;						//現在時刻を取得

                    rdatestr = rdate.ToString("F",						//変数rdatestrに指定文字列（日付）参照渡し
                        DateTimeFormatInfo.InvariantInfo);

                    // Text with neither substring is dropped without any output, but its
                    // connection is still closed.
                    if (strGetData.IndexOf("RLS", 0) != -1 ||				//受信データに"RLS"部分文字列が含まれているか判定
						strGetData.IndexOf("PIE", 0) != -1) {				//または"PIE"部分文字列が含まれているか判定
						
                        m_stwriter.Write("[" + rdatestr + "]" + ":");
						m_stwriter.WriteLine(strGetData);
						m_stwriter.Flush();

						this.Invoke(textdelegate,
									"[" + rdatestr + "]" + ":" + strGetData);
					}
					// Closed after every message, so a peer must connect again for each message.
					m_tcpclient.Close();
				}
            }
			catch(ThreadAbortException) {
				m_stwriter.Close();
				m_fstream = null;
			}
			catch(Exception) {
				m_stwriter.Close();
				m_fstream = null;
            }
        }
        #endregion

        #region その他のメソッド記述
        /// <summary>
        /// Shared by all four address fields. Backspace and ASCII digits pass; setting Handled
        /// discards every other key.
        /// </summary>
        private void t_addr_KeyPress(object sender, KeyPressEventArgs e)	//IPアドレス欄に0~9までの半角数字を打ち込む処理
        {																
            // 0-9の入力以外は無視する
            if ((e.KeyChar == 0x08) ||										//e.KeyCharがバックスペース(0x08)か判断
				((e.KeyChar >= 0x30) && (e.KeyChar <= 0x39))) {				//e.KeyCharが0~9内のどれかを判断
                //doNothing
            } else {
                e.Handled = true;
            }
		}

		/// <summary>
		/// The same filter for the port field.
		/// </summary>
		private void tb_rport_KeyPress(object sender, KeyPressEventArgs e) {//tb_rportに0~9までの半角数字を打ち込む処理
            // 0-9の入力以外は無視する
            if ((e.KeyChar == 0x08) ||										//e.KeyCharがバックスペース(0x08)か判断
                ((e.KeyChar >= 0x30) && (e.KeyChar <= 0x39))) {				//e.KeyCharが0~9内のどれかを判断
                //doNothing
            } else {
                e.Handled = true;
            }
		}

		/// <summary>
		/// The key filter passes digits only, but a paste can bring any text of up to 3 characters:
		/// TryParse rejects what is not a number, and the range test catches the rest, such as 300.
		/// </summary>
		private bool CheckIPaddr() {									//IPアドレスの入力値を確認する
			// The empty checks run first, in field order; only the first failing field is reported
			// and focused.
			if (t_addr1.Text == "") {
                MessageBox.Show("Empty First Address.", "Error");
                t_addr1.Focus();
                return false;
            }

            if (t_addr2.Text == "") {
                MessageBox.Show("Empty Second Address.", "Error");
                t_addr2.Focus();
                return false;
            }

            if (t_addr3.Text == "") {
                MessageBox.Show("Empty Third Address.", "Error");
                t_addr3.Focus();
                return false;
            }

            if (t_addr4.Text == "") {
                MessageBox.Show("Empty Forth Address.", "Error");
                t_addr4.Focus();
                return false;
            }

            int a;
            // One variable serves all four range checks; only the pass or fail result is used.
            if (!int.TryParse(t_addr1.Text, out a) || 0 > a || a > 255) {
                MessageBox.Show("Enter 0-255 @First Address", "Error");
                t_addr1.Focus();
                t_addr1.SelectAll();
                return false;
            }

			if (!int.TryParse(t_addr2.Text, out a) || 0 > a || a > 255) {
				MessageBox.Show("Enter 0-255 @Second Address", "Error");
				t_addr2.Focus();
                t_addr2.Focus();
                return false;
			}

			if (!int.TryParse(t_addr3.Text, out a) || 0 > a || a > 255) {
				MessageBox.Show("Enter 0-255 @Third Address", "Error");
				t_addr3.Focus();
                t_addr3.Focus();
                return false;
			}

			if (!int.TryParse(t_addr4.Text, out a) || 0 > a || a > 255) {
				MessageBox.Show("Enter 0-255 @Forth Address", "Error");
				t_addr4.Focus();
                t_addr4.Focus();
                return false;
			}

			return true;												//処理成功
        }

		/// <summary>
		/// Always runs on the UI thread: Stop calls it directly and the workers reach it through
		/// Invoke. Each text gets its own CRLF-terminated line.
		/// </summary>
		private void TextOut(String text) {								//文字列を表示するメソッド
			Tb_Generic.AppendText(text);								//テキスト入力欄に文字列を出力
			Tb_Generic.AppendText("\r\n");								//テキスト入力欄に改行を出力
        }

        /// <summary>
        /// Closes the active socket first so a blocked Receive or Accept returns, then aborts the
        /// worker and waits for it before the form goes away; a log the worker left open is closed.
        /// </summary>
        private void FormClose(object sender, FormClosingEventArgs e)	//フォームを閉じる時の処理
        {
            // Acts only while a worker exists. It unblocks the worker the same way Stop does
            // before aborting it.
            if (m_th != null) {
                //UDPとTCPで処理を変える
                if (Cb_Protocol.Text == "UDP") {						//UDPの場合

					if(m_udpclient != null) {
						m_udpclient.Close();
                    }
                } else {
                    //TCPの場合
                    if (m_tcpclient != null) {
                        m_tcpclient.Close();
                    }
                    m_tcplistener.Stop();
                }
                    m_th.Abort();
                    m_th.Join();
                    // Closes the log only when the worker has not already cleared the field.
                    if (m_fstream != null) m_fstream.Close();
               }
		}
        /// <summary>
        /// MaxLength is 3, so the third digit moves focus onward.
        /// </summary>
        private void t_addr1_TextChanged(object sender, EventArgs e)
        {
			// A field filled to MaxLength moves focus to the next field; the last field moves
			// it to Get Start.
			if (t_addr1.TextLength == t_addr1.MaxLength) {
                t_addr2.Focus();
            }
		}

		private void t_addr2_TextChanged(object sender, EventArgs e)
		{
			if (t_addr2.TextLength == t_addr2.MaxLength) {
				t_addr3.Focus();
			}
		}

		private void t_addr3_TextChanged(object sender, EventArgs e)
		{
			if (t_addr3.TextLength == t_addr3.MaxLength) {
				t_addr4.Focus();
			}
		}

		private void t_addr4_TextChanged(object sender, EventArgs e)
		{
			if (t_addr4.TextLength == t_addr4.MaxLength) {
				b_gcstart.Focus();
			}
        }
        /// <summary>
        /// The checkbox is disabled while a worker runs, so m_viewall cannot change during a
        /// session.
        /// </summary>
        private void chkViewAll_CheckedChanged(object sender, EventArgs e)
        {
            if (chkViewAll.Checked) {
                t_addr1.Enabled = false;
                t_addr2.Enabled = false;
                t_addr3.Enabled = false;
                t_addr4.Enabled = false;
            } else {
                t_addr1.Enabled = true;
                t_addr2.Enabled = true;
                t_addr3.Enabled = true;
                t_addr4.Enabled = true;
            }
            m_viewall = chkViewAll.Checked;
        }

        #endregion

		#region おまじない系統
		//デリゲードの宣言
		private delegate void ShowTextOut(String text);

        /// <summary>
        /// Releases the designer's components and then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing) //リソースの解放
        {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows フォーム デザイナで生成されたコード
        /// <summary>
        /// デザイナ サポートに必要なメソッドです。
        /// このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()							
        {
            b_gcstart = new System.Windows.Forms.Button();
            b_gcstop = new System.Windows.Forms.Button();
            l_apaddr = new System.Windows.Forms.Label();
            t_addr4 = new System.Windows.Forms.TextBox();
            t_addr1 = new System.Windows.Forms.TextBox();
            t_addr2 = new System.Windows.Forms.TextBox();
            t_addr3 = new System.Windows.Forms.TextBox();
            Tb_Generic = new System.Windows.Forms.TextBox();
            TextLabel = new System.Windows.Forms.Label();
            l_Port = new System.Windows.Forms.Label();
            Tb_Port = new System.Windows.Forms.TextBox();
            l_Protocol = new System.Windows.Forms.Label();
            Cb_Protocol = new System.Windows.Forms.ComboBox();
            chkViewAll = new System.Windows.Forms.CheckBox();
            SuspendLayout();
            // 
            // b_gcstart
            // 
            b_gcstart.Location = new System.Drawing.Point(293, 3);
            b_gcstart.Name = "b_gcstart";
            b_gcstart.Size = new System.Drawing.Size(76, 28);
            b_gcstart.TabIndex = 7;
            b_gcstart.Text = "Get Start";
            b_gcstart.UseVisualStyleBackColor = true;
            b_gcstart.Click += new System.EventHandler(b_gcstart_Click);
            // 
            // b_gcstop
            // 
            b_gcstop.Enabled = false;
            b_gcstop.Location = new System.Drawing.Point(293, 34);
            b_gcstop.Name = "b_gcstop";
            b_gcstop.Size = new System.Drawing.Size(76, 28);
            b_gcstop.TabIndex = 8;
            b_gcstop.Text = "Stop";
            b_gcstop.UseVisualStyleBackColor = true;
            b_gcstop.Click += new System.EventHandler(b_gcstop_Click);
            // 
            // l_apaddr
            // 
            l_apaddr.AutoSize = true;
            l_apaddr.Location = new System.Drawing.Point(12, 31);
            l_apaddr.Name = "l_apaddr";
            l_apaddr.Size = new System.Drawing.Size(94, 12);
            l_apaddr.TabIndex = 9;
            l_apaddr.Text = "Target IPAddress";
            // 
            // t_addr4
            // 
            t_addr4.Location = new System.Drawing.Point(241, 28);
            t_addr4.MaxLength = 3;
            t_addr4.Name = "t_addr4";
            t_addr4.Size = new System.Drawing.Size(38, 19);
            t_addr4.TabIndex = 4;
            t_addr4.Text = "126";
            t_addr4.TextChanged += new System.EventHandler(t_addr4_TextChanged);
            t_addr4.KeyPress += new System.Windows.Forms.KeyPressEventHandler(t_addr_KeyPress);
            // 
            // t_addr1
            // 
            t_addr1.Location = new System.Drawing.Point(112, 28);
            t_addr1.MaxLength = 3;
            t_addr1.Name = "t_addr1";
            t_addr1.Size = new System.Drawing.Size(37, 19);
            t_addr1.TabIndex = 1;
            t_addr1.Text = "192";
            t_addr1.TextChanged += new System.EventHandler(t_addr1_TextChanged);
            t_addr1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(t_addr_KeyPress);
            // 
            // t_addr2
            // 
            t_addr2.Location = new System.Drawing.Point(155, 28);
            t_addr2.MaxLength = 3;
            t_addr2.Name = "t_addr2";
            t_addr2.Size = new System.Drawing.Size(37, 19);
            t_addr2.TabIndex = 2;
            t_addr2.Text = "168";
            t_addr2.TextChanged += new System.EventHandler(t_addr2_TextChanged);
            t_addr2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(t_addr_KeyPress);
            // 
            // t_addr3
            // 
            t_addr3.Location = new System.Drawing.Point(198, 28);
            t_addr3.MaxLength = 3;
            t_addr3.Name = "t_addr3";
            t_addr3.Size = new System.Drawing.Size(37, 19);
            t_addr3.TabIndex = 3;
            t_addr3.Text = "0";
            t_addr3.TextChanged += new System.EventHandler(t_addr3_TextChanged);
            t_addr3.KeyPress += new System.Windows.Forms.KeyPressEventHandler(t_addr_KeyPress);
            // 
            // Tb_Generic
            // 
            Tb_Generic.BackColor = System.Drawing.SystemColors.Window;
            Tb_Generic.Font = new System.Drawing.Font("ＭＳ ゴシック", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            Tb_Generic.Location = new System.Drawing.Point(12, 153);
            Tb_Generic.MaxLength = 0;
            Tb_Generic.Multiline = true;
            Tb_Generic.Name = "Tb_Generic";
            Tb_Generic.ReadOnly = true;
            Tb_Generic.Size = new System.Drawing.Size(388, 184);
            Tb_Generic.TabIndex = 13;
            Tb_Generic.TabStop = false;
            // 
            // TextLabel
            // 
            TextLabel.AutoSize = true;
            TextLabel.Location = new System.Drawing.Point(12, 126);
            TextLabel.Name = "TextLabel";
            TextLabel.Size = new System.Drawing.Size(120, 12);
            TextLabel.TabIndex = 12;
            TextLabel.Text = "VALVORO Event Code";
            // 
            // l_Port
            // 
            l_Port.AutoSize = true;
            l_Port.Location = new System.Drawing.Point(12, 65);
            l_Port.Name = "l_Port";
            l_Port.Size = new System.Drawing.Size(69, 12);
            l_Port.TabIndex = 10;
            l_Port.Text = "Port Number";
            // 
            // Tb_Port
            // 
            Tb_Port.Location = new System.Drawing.Point(112, 61);
            Tb_Port.MaxLength = 6;
            Tb_Port.Name = "Tb_Port";
            Tb_Port.Size = new System.Drawing.Size(52, 19);
            Tb_Port.TabIndex = 5;
            Tb_Port.Text = "1234";
            Tb_Port.KeyPress += new System.Windows.Forms.KeyPressEventHandler(tb_rport_KeyPress);
            // 
            // l_Protocol
            // 
            l_Protocol.AutoSize = true;
            l_Protocol.Location = new System.Drawing.Point(12, 97);
            l_Protocol.Name = "l_Protocol";
            l_Protocol.Size = new System.Drawing.Size(47, 12);
            l_Protocol.TabIndex = 11;
            l_Protocol.Text = "Protocol";
            // 
            // Cb_Protocol
            // 
            Cb_Protocol.FormattingEnabled = true;
            Cb_Protocol.Items.AddRange(new object[]{
            "UDP",
            "TCP"});
            Cb_Protocol.Location = new System.Drawing.Point(112, 94);
            Cb_Protocol.Name = "Cb_Protocol";
            Cb_Protocol.Size = new System.Drawing.Size(63, 20);
            Cb_Protocol.TabIndex = 6;
            // 
            // chkViewAll
            // 
            chkViewAll.AutoSize = true;
            chkViewAll.Location = new System.Drawing.Point(14, 7);
            chkViewAll.Name = "chkViewAll";
            chkViewAll.Size = new System.Drawing.Size(184, 16);
            chkViewAll.TabIndex = 0;
            chkViewAll.Text = "View all VALVORO Event Code";
            chkViewAll.UseVisualStyleBackColor = true;
            chkViewAll.CheckedChanged += new System.EventHandler(chkViewAll_CheckedChanged);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(414, 348);
            Controls.Add(chkViewAll);
            Controls.Add(Cb_Protocol);
            Controls.Add(l_Protocol);
            Controls.Add(Tb_Port);
            Controls.Add(l_Port);
            Controls.Add(TextLabel);
            Controls.Add(Tb_Generic);
            Controls.Add(t_addr3);
            Controls.Add(t_addr2);
            Controls.Add(t_addr1);
            Controls.Add(t_addr4);
            Controls.Add(l_apaddr);
            Controls.Add(b_gcstop);
            Controls.Add(b_gcstart);
            MaximizeBox = false;
            Name = "Form1";
            Text = "VALVORO Event Code Logger ver4.0.0.0";
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormClose);
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

        #endregion
    }
}
