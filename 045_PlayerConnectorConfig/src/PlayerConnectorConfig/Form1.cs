using System;
using System.IO;
using System.Windows.Forms;
using NetFwTypeLib;
using PlayerConnectorConfig.Configuration;

namespace PlayerConnectorConfig
{
    /// <summary>
    /// Turns the player's remote actions connector on or off: writes or removes the listening port
    /// in the player's local configuration file, and opens or closes that TCP port in the Windows
    /// firewall.
    /// </summary>
    public partial class Form1 : Form
    {
        /// <summary>
        /// The rule this program adds to the firewall; it is found again by this name.
        /// </summary>
        private const string FIREWALL_RULE_NAME = "TelveFen Player remote actions";

        /// <summary>
        /// Port proposed when the configuration has none yet.
        /// </summary>
        private const int DEFAULT_REMOTE_ACTIONS_PORT = 8080;

        /// <summary>
        /// NET_FW_IP_PROTOCOL_TCP
        /// </summary>
        private const int NET_FW_IP_PROTOCOL_TCP = 6;

        private LocalConfigurationManager m_refConfigurationManager;

        public Form1()
        {
            InitializeComponent();

            // The local file the player reads first (IFWApplicationConfiguration.GetConfig):
            // <common application data>\SellaNex\TelveFen5\TelveFen Player\Local.config
            string strConfigFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "SellaNex", "TelveFen5", "TelveFen Player", "Local.config");
            Directory.CreateDirectory(Path.GetDirectoryName(strConfigFile));
            m_refConfigurationManager = new LocalConfigurationManager(strConfigFile);
            configFileLabel.Text = strConfigFile;

            // -1 means no port is configured: the connector is off.
            int port = m_refConfigurationManager.GetRemoteActionsPort();
            enableCheckBox.Checked = port != -1;
            portUpDown.Value = port != -1 ? port : DEFAULT_REMOTE_ACTIONS_PORT;
            portUpDown.Enabled = enableCheckBox.Checked;
        }

        private void enableCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            portUpDown.Enabled = enableCheckBox.Checked;
        }

        private void applyButton_Click(object sender, EventArgs e)
        {
            int port = (int)portUpDown.Value;
            try
            {
                if (enableCheckBox.Checked)
                {
                    m_refConfigurationManager.SetRemoteActionsPort(port);
                }
                else
                {
                    m_refConfigurationManager.RemoveRemoteActionsPort();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("The player configuration could not be saved: " + ex.Message, "Player connector");
                return;
            }

            try
            {
                INetFwPolicy2 policy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2", true));
                RemoveFirewallRule(policy);
                if (enableCheckBox.Checked)
                {
                    AddFirewallRule(policy, port);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("The player configuration is saved, but the firewall could not be updated: " + ex.Message, "Player connector");
                return;
            }

            MessageBox.Show(enableCheckBox.Checked ? "The player listens for remote actions on port " + port + "." : "Remote actions are turned off.", "Player connector");
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Allows incoming TCP connections on the port, on every network interface.
        /// </summary>
        private static void AddFirewallRule(INetFwPolicy2 policy, int port)
        {
            INetFwRule2 rule = (INetFwRule2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule", true));
            rule.Name = FIREWALL_RULE_NAME;
            rule.Description = "Remote actions for the TelveFen Player";
            rule.Protocol = NET_FW_IP_PROTOCOL_TCP;
            rule.LocalPorts = port.ToString();
            rule.InterfaceTypes = "All";
            rule.Enabled = true;
            rule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
            policy.Rules.Add(rule);
        }

        /// <summary>
        /// Removes every rule of this program; Remove deletes one rule of that name per call.
        /// </summary>
        private static void RemoveFirewallRule(INetFwPolicy2 policy)
        {
            bool bFound = true;
            while (bFound)
            {
                bFound = false;
                foreach (INetFwRule2 rule in policy.Rules)
                {
                    if (rule.Name == FIREWALL_RULE_NAME)
                    {
                        bFound = true;
                        break;
                    }
                }
                if (bFound)
                {
                    policy.Rules.Remove(FIREWALL_RULE_NAME);
                }
            }
        }
    }
}
