/*
 * Provides two bindable view-model classes: one holds paging state (first/last page flags, a
 * keep-newest flag, current page and page total), and one holds a countdown value and a list of
 * five chart items. Each property setter stores the new value and then raises PropertyChanged
 * through the class's OnPropertyChanged, so a bound view refreshes. No state is shared between the
 * two classes. The second class fills its list in its constructor and takes each item's Fill from
 * WeighterColorDB by the item's title.
 */
using LANROTEC.Weight.UI.Client.UIModule;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace LANROTEC.Weight.UI.Client.UnitTests
{
    /// <summary>
    /// 缓冲器弹出窗口
    /// </summary>
    public class UnitTests_BufferWindow : INotifyPropertyChanged
    {
        /// <summary>
        /// 是否为第一页
        /// </summary>
        public bool IsFirstPage
        {
            get { return isFirstPage; }
            set
            {
                // Equal values return early, so assigning the same value again raises no
                // PropertyChanged and bound views don't refresh for nothing; every setter in both
                // classes keeps this rule.
                if (isFirstPage == value)
                {
                    return;
                }
                isFirstPage = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsFirstPage)));
            }
        }
        /// <summary>
        /// 是否为最后一页
        /// </summary>
        public bool IsLastPage
        {
            get { return isLastPage; }
            set
            {
                if (isLastPage == value)
                {
                    return;
                }
                isLastPage = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLastPage)));
            }
        }
        /// <summary>
        /// 是否保持最新
        /// </summary>
        public bool IsKeepNewest
        {
            get { return isKeepNewest; }
            set
            {
                if (isKeepNewest == value)
                {
                    return;
                }
                isKeepNewest = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsKeepNewest)));
            }
        }
        /// <summary>
        /// 当前页
        /// </summary>
        public int CurrentPage
        {
            get { return currentPage; }
            set
            {
                if (currentPage == value)
                {
                    return;
                }
                currentPage = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentPage)));
            }
        }
        /// <summary>
        /// 总页数
        /// </summary>
        public int TotalPages
        {
            get { return totalPages; }
            set
            {
                if (totalPages == value)
                {
                    return;
                }
                totalPages = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalPages)));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public UnitTests_BufferWindow()
        {
        }
        /// <summary>
        /// Every setter calls this after storing its field, so handlers read the new value through
        /// the getter.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call cannot leave a null to invoke.
            var changed = PropertyChanged;
            if (changed != null)
            {
                changed(this, eventArgs);
            }
        }
        /// <summary>
        /// All five backing fields start at false or 0, and setting them to those values raises no
        /// event because of the equality guard.
        /// </summary>
        bool isFirstPage = default(bool);
        bool isLastPage = default(bool);
        bool isKeepNewest = default(bool);
        int currentPage = default(int);
        int totalPages = default(int);
    }
    public class UnitTests_FlowGraphModelView : INotifyPropertyChanged
    {
        /// <summary>
        /// 自动保持最新剩余时间
        /// 如果设置为0则表示不启用，否则一旦发现自动保持最新的功能关闭则
        /// 继续开启它！直到计时器减少为0
        /// </summary>
        public int AutoKeepNewestTimeRemaining
        {
            get { return autoKeepNewestTimeRemaining; }
            set
            {
                if (autoKeepNewestTimeRemaining == value)
                {
                    return;
                }
                autoKeepNewestTimeRemaining = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AutoKeepNewestTimeRemaining)));
            }
        }
        public List<FlowGraphModelView_Item> Items
        {
            get { return items; }
            set
            {
                // For a List, object.Equals compares references: assigning the same instance is
                // ignored, while a new list with identical contents still notifies. Adding to or
                // removing from the list through Items raises nothing.
                if (object.Equals(items, value))
                {
                    return;
                }
                items = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Items)));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public UnitTests_FlowGraphModelView()
        {
            // Going through the property raises PropertyChanged here, but a handler can't be
            // attached yet inside the constructor, so nothing is notified.
            Items = new List<FlowGraphModelView_Item>();
            // Of the five sample items, only "B" starts Visible; the others are Hidden.
            Items.Add(new FlowGraphModelView_Item { Title = "A", Value = 103.1, Visibility = Visibility.Hidden });
            Items.Add(new FlowGraphModelView_Item { Title = "B", Value = 10, Visibility = Visibility.Visible });
            Items.Add(new FlowGraphModelView_Item { Title = "C", Value = 23, Visibility = Visibility.Hidden });
            Items.Add(new FlowGraphModelView_Item { Title = "D", Value = 46.7, Visibility = Visibility.Hidden });
            Items.Add(new FlowGraphModelView_Item { Title = "E", Value = 80, Visibility = Visibility.Hidden });
            foreach (var item in Items)
            {
                // Fill is looked up by each item's Title, so items with the same title get the
                // same colour.
                item.Fill = WeighterColorDB.GetSelf(item.Title);
            }
        }
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            var changed = PropertyChanged;
            if (changed != null)
            {
                changed(this, eventArgs);
            }
        }
        /// <summary>
        /// Starts at 10 instead of 0, so under the rule in the property's comment the countdown is
        /// active from construction.
        /// </summary>
        int autoKeepNewestTimeRemaining = 10;
        List<FlowGraphModelView_Item> items = default(List<FlowGraphModelView_Item>);
    }
}
