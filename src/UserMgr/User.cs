/*
 * The workstation's users. rank -1 is the administrator, -2 a vice administrator, 0 the guest and
 * 1.. ordinary users, each of whom belongs to an administrator or vice administrator (Owner).
 */
using Common.Data;

namespace Common.UserMgr
{
    public class User
    {
        public string name = "";
        /// <summary>级别: -1 管理员, -2 副管理, 0 访客, 1.. 用户
        /// </summary>
        public int rank;
        /// <summary>所属的管理员或副管理
        /// </summary>
        public User Owner;
        /// <summary>存入谱图的用户项: 名称及上司名称
        /// </summary>
        public UserItem UI { get { return new UserItem(name, Owner == null ? "" : Owner.name); } }
        /// <summary>归档时记下的用户文字
        /// </summary>
        public string Text { get { return UI.ToString(); } }
        public override string ToString() { return name; }
    }

    /// <summary>一项设置的修改: 项目, 当前值, 另一值
    /// </summary>
    public class AuditItem
    {
        public string item, value1, value2;
        public AuditItem(string item, string value1, string value2)
        {
            this.item = item; this.value1 = value1; this.value2 = value2;
        }
    }
}
