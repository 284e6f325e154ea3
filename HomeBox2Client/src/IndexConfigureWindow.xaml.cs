using Newtonsoft.Json.Linq;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace HomeBox2Client
{
    /// <summary>
    /// Lists every index definition with the panel's ones selected; definitions can be added,
    /// renamed, marked for deletion and selected.
    /// </summary>
    public partial class IndexConfigureWindow : Window
    {
        /// <summary>
        /// Gets the entries that changed when Apply is pressed.
        /// </summary>
        public Action<IEnumerable<IndexInfo>> Applied { get; set; }

        public ReactiveCollection<IndexInfo> Indices { get; } = new ReactiveCollection<IndexInfo>();

        public ReactiveProperty<bool> IsLoading { get; } = new ReactiveProperty<bool>(true);

        public IndexConfigureWindow()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        /// <summary>
        /// The panel's entries, selected or not, are copied, so that their values and selection go
        /// with them and nothing changes in the panel before Apply.
        /// </summary>
        public async Task InitAsync(FileInfo info, IEnumerable<IndexInfo> panelIndices)
        {
            var panel = panelIndices.ToDictionary(i => i.Id);
            foreach (var definition in await info.GetAllIndicesAsync())
            {
                IndexInfo index;
                if (panel.TryGetValue(definition.TryGetValue("indexDefinitionId", 0), out var inPanel))
                {
                    index = new IndexInfo(inPanel);
                }
                else
                {
                    index = new IndexInfo(definition, info.HomeBoxInfo.IsAdministrator);
                    index.InitIsSelected(false);
                }
                this.Indices.Add(index);
            }
            this.IsLoading.Value = false;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            var index = new IndexInfo(new JObject(), true);
            index.InitIsSelected(false);
            index.TurnOnCreatedFlag();
            this.Indices.Add(index);
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            this.Applied?.Invoke(this.Indices.Where(i => i.IsValueChanged).ToArray());
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
