using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;

/// <summary>
/// List cell for one task of the selected quest: its description, progress and go button. The
/// view model recomputes its fields and then raises UpdateContent, so the cell reads them again
/// on that change; the go button hides once the task is done and stays disabled while the task
/// waits for its prerequisite.
/// </summary>
public class TaskElementView : BaseCollectionViewCell<TaskElementViewModel>
{
	public UILabel LabelTaskDetail;

	public UILabel LabelTaskFulFill;

	public UIButton BtnGo;

	public UILabel LabelGo;

	protected override void Awake()
	{
		base.Awake();
		this.DelayBind(() =>
		{
			var set = this.CreateBindingSet<TaskElementView, TaskElementViewModel>();
			set.Bind(BtnGo).To(vm => vm.SelectTaskCommand);
			set.Apply();

			AddDisposable(ViewModel.WeakSubscribe<bool>(() => ViewModel.UpdateContent, UpdateContent));
			UpdateContent(null, null);
		});
	}

	public void UpdateContent(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		LabelTaskDetail.text = ViewModel.TaskDetail;
		LabelTaskFulFill.text = ViewModel.TaskFulFill;
		LabelGo.text = ViewModel.GoText;
		BtnGo.gameObject.SetActive(ViewModel.ShowGoBtn);
		BtnGo.isEnabled = !ViewModel.IsLocked;
	}
}
