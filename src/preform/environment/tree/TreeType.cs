namespace play_car.preform.environment.tree;

// 树编码
internal enum TreeType
{
    // 黄树 绿树 白树
    Yello,
    /// <summary>
    /// These are the tree color variants.
    /// </summary>
    Green,
    White,

    // 开始绿色
    StartGreen,
    
    // 黄绿树
    YelloGreen,
}
