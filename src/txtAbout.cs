/*
 * Supplies the workstation's built-in help as five Chinese texts, one per public string field,
 * grouped into online, offline and plugin-development topics. The online and offline sides each
 * have a "new features" text and a "description" text. Every field is an instance member set from
 * a verbatim literal, so a caller creates a txtAbout and reads the field it wants to show; nothing
 * is computed and no call order applies.
 */
using System.Windows.Forms;

namespace Common
{
    /// <summary>
    /// The fields are public and writable, so any code holding an instance can replace a text
    /// before it is displayed.
    /// </summary>
    public class txtAbout
    {
        #region string AboutNewOn

        /// <summary>
        /// Holds only a braced placeholder line, and because the literal opens right after @" the
        /// text begins and ends with a line break.
        /// </summary>
        public string AboutNewOn
= @"
{初版暂无}
";
        #endregion

        #region string AboutDescriptOn

        /// <summary>
        /// Line breaks and leading spaces inside a verbatim literal are kept exactly, so this
        /// indentation is what the reader sees; no code here expands the %Y to %C path tokens the
        /// text lists.
        /// </summary>
        public string AboutDescriptOn
= @"
工作站在线功能介绍:
    与硬件互联采集谱图.
    并提供开放的插件接口,符合规范的插件都能被系统识别并自动加载.

实验信息-保存路径: 支持时间设定
    年%Y ,  月%M ,  日%D ,  时%h ,  分%m ,  秒%s ,  计数%C 

采集谱图:
    停止采集(有加密锁时)会将谱图保存到磁盘
    停止后,修改方法(比如积分参数)采用后:
        可观察到结果变化,但并不更新到磁盘上U20文件

用户体系(有4个等级):
    管理员:  1个
    副管理:  n个 (由管理员设置)
    用户:n个 (由管理员或副管理设置) 分别为管理员系/各副管系用户
    访客:    1个

    管理员, 副管理没有级别
    用户有自然数级别,如 1, 2, 3, 4...
    访客的级别是0

备份:
    当管理员在备份窗口勾选[采样结束时备份], 新采集的谱图会被添加到下方待备份列表
    服务器运行在企业或监管部门指定的远程主机上.
    离线可验证文件与远程备份的一致性
";
        #endregion

        #region string AboutNewOff

        /// <summary>
        /// Holds the same placeholder as AboutNewOn, kept as a separate field so the offline text
        /// can change on its own.
        /// </summary>
        public string AboutNewOff
= @"
{初版暂无}
";
        #endregion

        #region string AboutDescriptOff

        /// <summary>
        /// The text's negative-threshold example works like this: the shared valley sits 10 below
        /// the baseline, so a threshold of -15 is never reached and the result is two positive
        /// peaks, while -5 is passed and the valley becomes one negative peak.
        /// </summary>
        public string AboutDescriptOff
= @"
工作站离线功能描述:
    处理各类谱图,拿到结果报告
    (统计类[总结/系统适应性]报告需要高级加密锁支持)
    
环境(保存离线的整体状态):
    各主页面有诸多表格,各表显示的列,顺序,小数位数等;
    以及谱图显示,预览页面等相关设置
    以及[系统适应性]页面,当前打开的SST文件
    以及调阅备份时,曾用过的目标网址,文件夹,搜索条件等
    (第1个主页面,专用于单谱图,各页面内容,均内置于谱图中,不属于环境管理范围)

谱图文件级别(实际指的用户):
    谱图文件内存有两个用户,固定的[采集用户],和可变的[当前用户].
    定位文件级别时,先查看当前用户, 若失败则定位其上司(管理员或副管)
    再失败,查采集用户,再失败,查采集用户的上司(管理员或副管),
    以上查询均失败(比如这是另一家公司采集的文件,整个用户体系变了)时,文件当前被定为管理员级.
    这样,文件级别就是: 管理员级, 或副管理级, 或用户自然数级, 访客级.
    修改[当前用户],文件级别可以被提升或下降(受限于登录用户的级别)

关于读(打开) 写(修改/保存)权限:
    (登录用户自己的文件均可读写)
    管理员:无限制
    副管理:可读任何系的用户文件，可写自系下辖用户文件
    用户-    读: 管理员系用户,可读取任何系用户; 副管系用户,可读取自身系用户文件
                 写: 只取决于级别, 高于或等于文件级别就可写
    访客:    仅限读写访客级文件

谱图显示区 显示逻辑:
    打开谱图: 谱图全逻辑,或上次关闭时的逻辑
    双击谱图界面右上角谱图名: 当前谱图第2峰高
    右向左拖曳时:  当前谱图全逻辑 (按Alt 全部谱图全逻辑) (按Ctrl 全部谱图第2峰高)

谱图显示-显示偏移:
    多张谱图同时显示时,可以逐次平移横纵坐标
    (此时仅显示单独的谱图线)

积分全局参数-负蜂阈值:
    指相对当前基线的偏移量. 即使用当前基线值+偏移量,作为当前的正/负域分界.
    比如两个相邻峰,中间的共同谷点,在基线下方10mAU处
    指定负阈值-15: 从基线降低15 才检出负峰, 因此, 结果会是两个相邻正峰
    指定负阈值-5: 从基线降低5 就检出负峰, 因此,结果会是中间为1个负峰

预览/报告编辑-图像宽度,高度[%/-]数值:
    正值 表示%,即占页面宽度/高度的比值
    负值 表示绝对值,即直接指定图像的宽度/高度
    最终的像素宽度或高度过小,会屏蔽图像打印

计算-自定义列:
    自定义某些二次处理, 比如需要1列结果是: √面积/2 + 峰高; √(面积/2); (面积+高度)/2
    公式中可以关联别的组分, 比如都与组分1的面积相比: 面积/组分1.面积 
    多谱图情况下: 
        自定义列的标题,由当前谱图决定; 
        非当前谱图的该列,(不检查公式)只要[标题栏]一致,即显示值.

预览/打印报告需要有加密锁:
    否则,无法对U20文件进行校验, 报告开头就会显示“-?-”

";
        #endregion

        #region string AboutPluginDev

        /// <summary>
        /// The full-width quote marks used in this text are not ASCII double quotes, so they do not
        /// end the verbatim literal; an ASCII quote would have to be written twice.
        /// </summary>
        public string AboutPluginDev
= @"
                    欢迎广大用户自主开发插件应用

说明:
1. 工作站提供了开发硬件控制的接口
    只要有硬件的通信协议,即可为U2000工作站,编写控制外部硬件设备的 插件.dll
2. 这些(协议下属的)子件,可以配置到[方法-仪器配置]页面
3. 界面语言: 
    主程序快捷工具栏,右侧的大图标,单击即可在Config目录生成Texts文件夹.
    用户可自行更改使用全套的界面,比如其它语言版本. 
4. 界面图标: 
    (Config\Images中是程序使用的全套图标)
    用户可自行更换,注意不要改变(像素)大小! 
    图标左上角(0,0)像素的颜色,为指定透明色.
        (公开项中: “关于”,”软件” 两张图片,只在软件名称不叫U2000时被采用. 
        软件名称的更改,需要加密锁验证通过.
        ”软件”: 即主程序快捷按钮栏,右边的大图像
        “关于”: 即软件关于对话框,第1个页面的图像背景)
5. 开发插件时,若希望更改软件名称,请在购买加密锁时,告知新的名称.

示例工程
工具:                    Microsoft Visual Studio 2008 C#
.Net版本:                3.0
生成-目标平台:    x86

源码推荐阅读顺序:
    1. Ctrl.cs                    子件基类
    2. ComProtocol.cs        通信协议
    3. 各个子件

结构:
    一个产品(仪器)一般包括几个部分(子件),
    比如一台液相仪,包括进样器,泵,检测器等.
    这台仪器与电脑连接,会使用一套 通讯协议(串口/网口…)
    因此,结构是:
            通讯协议(组件)		实现IComProtocol接口
    下辖:子件1:进样器		建议实现ISampler接口
            子件2:泵			建议实现ICtrl接口
            子件3:柱温箱		建议实现ICtrl接口
            子件4:检测器		建议实现IChannel接口
            子件5:馏分收集		建议实现INotify接口
            子件…
    实现ICtrl的就成为子件;
    另外提供了几个专门的接口ISampler, IChannel,IManage,INotify,IResult
    (在ICtrl上增加了相应特色函数)

程序启动时,会扫描Config\*.dll中所有的[通讯协议]
[仪器配置]对话框显示协议(组件)中包含的子件

某些企业产品是单一子件,比如专业生产自动进样器的企业. 
所以,一个通信协议下仅有1个子件,是正常而普遍的.
若某产品也经常出现将子件单独销售的情况,
那么可以灵活安排,单子件协议,多子件协议都行.

                                                            示范仪器厂
                                                                                2016年6月
";
        #endregion

    }
}
