/*
 * Holds a list of named custom commands along with local and UTC last-update times. Update copies
 * another list into this one in place and keeps the same Items list object. Clone builds a
 * separate list whose commands are copied through CustomCommandModel.Clone.
 */
using System;
using System.Collections.Generic;

namespace lanlaLia.Model
{
    public class CustomCommandListModel
    {
        public const int DefaultCount = 5;

        public CustomCommandListModel()
        {
            Items = new List<CustomCommandModel>();
            LastUpdateTime = DateTime.MinValue;
            LastUpdateUTCTime = DateTime.MinValue;
        }

        public List<CustomCommandModel> Items { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public DateTime LastUpdateUTCTime { get; set; }

        public void Update(CustomCommandListModel model)
        {
            Items.Clear();

            // The incoming items are added as the same objects, so both lists then share them and
            // an edit through either one shows in the other.
            foreach (var item in model.Items)
            {
                Items.Add(item);
            }

            this.LastUpdateTime = model.LastUpdateTime;
            this.LastUpdateUTCTime = model.LastUpdateUTCTime;
        }

        public CustomCommandListModel Clone()
        {
            CustomCommandListModel model = new CustomCommandListModel();
            
            foreach (var item in Items)
            {
                // Each command is cloned, so editing the copy does not touch this list's commands.
                model.Items.Add(item.Clone());
            }

            model.LastUpdateTime = LastUpdateTime;
            model.LastUpdateUTCTime = LastUpdateUTCTime;

            return model;
        }

    }
}
