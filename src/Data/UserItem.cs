/*
 * Names the user a run belongs to and that user's administrator or vice administrator, as stored in
 * a run file; Ret finds them among the users of this workstation.
 */
using System.IO;
using Common.UserMgr;

namespace Common.Data
{
    public class UserItem
    {
        public string name = "", owner = "";
        public UserItem() { }
        public UserItem(string name, string owner) { this.name = name; this.owner = owner; }

        /// <summary>所指用户, 找不到则其上司, 再找不到则 null
        /// </summary>
        public User Ret
        {
            get { return Gbl.users.Find(u => u.name == name) ?? Gbl.users.Find(u => u.name == owner); }
        }
        public void Read(BinaryReader br)
        {
            name = br.ReadString();
            owner = br.ReadString();
        }
        public void Write(BinaryWriter bw)
        {
            bw.Write(name);
            bw.Write(owner);
        }
        public override string ToString() { return string.IsNullOrEmpty(owner) ? name : name + " (" + owner + ")"; }
    }

    public delegate void ShowBackupInfoHandler(U20 u20);
}
