using System;
using System.Windows.Forms;
using AppComHelper;

namespace IxroTor
{
    /// <summary>
    /// Выделение объектов основной карты для стартовой формы: выделенные объекты забирает в
    /// документ открытая затем форма (StartForm.IsSelect).
    /// </summary>
    public class TMyActionSelectObjectsOnMap : TMyActionSelect
    {
        /// <summary>
        /// Виртуальная процедура создания мода карты
        /// </summary>
        /// <param name="task">Родитель</param>
        /// <param name="ident">Код мода карты</param>
        public TMyActionSelectObjectsOnMap(PanTask task, int ident)
            : base(task, ident)
        {
        }//TMyActionSelectObjectsOnMap


        ~TMyActionSelectObjectsOnMap() { Dispose(false); }


        /// <summary>
        /// Виртуальная функция выбора объекта на карте: объект уже выделен на карте, здесь
        /// только обновляется подсказка.
        /// </summary>
        /// <param name="aObj">Выбраный объект</param>
        /// <returns>1</returns>
        public override int SelectObject(int aObj)
        {
            Comment();
            return 1;
        }//SelectObject


        /// <summary>
        /// Виртуальная функция вывода подсказки в строке состояния
        /// </summary>
        public override void Comment()
        {
            myTask.MapWindow.SetMessage("Выделено объектов: " + MapAccess.mapTotalSeekObjectCount(HMap));
        }//Comment


        public override void Setup()
        {
            Comment();
        }//Setup


        /// <summary>
        /// Виртуальная функция действия при нажатии правой кнопки
        /// </summary>
        public override int RightDown(uint modKeys, ref System.Drawing.Point point)
        {
            ContextMenuStrip addObj = new ContextMenuStrip();
            ToolStripMenuItem executeMenuItem = new ToolStripMenuItem("Выполнить операцию");
            executeMenuItem.Click += new EventHandler(ExecuteMenuItem_Click);
            ToolStripMenuItem cancelMenuItem = new ToolStripMenuItem("Отменить");
            cancelMenuItem.Click += new EventHandler(CancelMenuItem_Click);
            addObj.Items.Add(executeMenuItem);
            addObj.Items.Add(new ToolStripSeparator());
            addObj.Items.Add(cancelMenuItem);
            addObj.Show(Cursor.Position);
            return 1;
        }//RightDown


        /// <summary>
        /// The selection stays on the map: the start form opened by CmStart reads it.
        /// </summary>
        private void ExecuteMenuItem_Click(object sender, EventArgs e)
        {
            Quit();
            myTask.CmStart();
        }

        private void CancelMenuItem_Click(object sender, EventArgs e)
        {
            myTask.StrartAction();
            Quit();
        }

    }//TMyActionSelectObjectsOnMap
}
