/*
 * Gives the designer's labels and event box to Define so that other threads can report status
 * through them. On load it reads the blacklist accounts that have not yet expired, connects to the
 * alarm centre, starts the panel listener and starts a background resend thread. On closing it
 * stops the listener and the centre connection.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace RalteTec
{
    public partial class Form1 : Form
    {
        private TcpServer tcpServer;

        public Form1()
        {
            InitializeComponent();
            Define.lbSia = lbSia;
            Define.lbAc = lbAc;
            Define.tbEvent = tbEvent;
        }

        /// <summary>
        /// 读取黑名单，连接报警中心，启动监听和重发线程
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            using (var db = new ORMContext())
            {
                // AsEnumerable loads every row first, so the expiry test against DateTime.Now runs
                // in memory. Only accounts whose Expire is later than load time are kept.
                Define.Blacklist = db.Blacklist.AsEnumerable().Where(b => b.Expire > DateTime.Now).Select(b => b.Account).ToList();
            }
            Define.TcpClient = new TcpClient(Define.ForwardIp, ushort.Parse(Define.ForwardPort), "Alarm Center");
            Define.TcpClient.Start();
            tcpServer = new TcpServer(ushort.Parse(Define.DevPort));
            tcpServer.Start();
            new Thread(RalteTec.Events.ReSend) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 关闭监听和报警中心连接
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            tcpServer.Stop();
            Define.TcpClient.Stop();
            Define.TcpClient.Dispose();
        }
    }
}
