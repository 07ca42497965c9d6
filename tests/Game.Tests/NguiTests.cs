using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The widget toolkit's rules the game leans on: clicks reach their handlers, grids lay out, tweens finish.
    [Collection("Engine")]
    public class NguiTests
    {
        public NguiTests() { EngineHost.Reset(); }

        static T Make<T>(string name) where T : Component { return new GameObject(name).AddComponent<T>(); }

        [Fact]
        public void ClickReachesEveryHandlerOnceUnlessTheButtonIsDisabled()
        {
            UIButton button = Make<UIButton>("Ok");
            int first = 0, second = 0, listener = 0;
            EventDelegate.Callback one = () => first++;
            EventDelegate.Add(button.onClick, one);
            EventDelegate.Add(button.onClick, one);
            button.onClick.Add(new EventDelegate(() => second++));
            UIEventListener.Get(button.gameObject).onClick += go => listener++;

            Assert.True(NGUIHost.Click(button.gameObject));
            Assert.Equal(new[] { 1, 1, 1 }, new[] { first, second, listener });

            button.isEnabled = false;
            NGUIHost.Click(button.gameObject);
            Assert.Equal(1, first);
            Assert.Equal(1, second);
        }

        [Fact]
        public void ClickSwitchesToggleGroupsAndTypingSubmitsInput()
        {
            UIToggle a = Make<UIToggle>("A"), b = Make<UIToggle>("B");
            a.group = b.group = 3;
            a.value = true;
            EngineHost.RunFrame(0.1f);
            int changes = 0;
            EventDelegate.Add(b.onChange, () => changes++);

            NGUIHost.Click(b.gameObject);
            NGUIHost.Click(b.gameObject);
            Assert.True(b.value);
            Assert.False(a.value);
            Assert.Equal(1, changes);

            UIInput input = Make<UIInput>("Name");
            input.label = input.gameObject.AddComponent<UILabel>();
            input.characterLimit = 4;
            string changed = null;
            int submits = 0;
            EventDelegate.Add(input.onChange, () => changed = UIInput.current.value);
            EventDelegate.Add(input.onSubmit, () => submits++);
            Assert.True(NGUIHost.Type(input.gameObject, "Maple"));
            Assert.Equal("Mapl", changed);
            Assert.Equal("Mapl", input.label.text);
            Assert.Equal(1, submits);
        }

        [Fact]
        public void RepositionOrdersActiveChildrenIntoCells()
        {
            UIGrid grid = Make<UIGrid>("Grid");
            grid.cellWidth = 10f;
            grid.cellHeight = 20f;
            grid.maxPerLine = 2;
            var kids = new Dictionary<string, Transform>();
            foreach (string n in new[] { "c", "a", "hidden", "b" })
            {
                var go = new GameObject(n);
                go.transform.parent = grid.transform;
                kids[n] = go.transform;
            }
            kids["hidden"].gameObject.SetActive(false);

            grid.Reposition();
            Assert.Equal(new Vector3(0f, 0f, 0f), kids["c"].localPosition);
            Assert.Equal(new Vector3(10f, 0f, 0f), kids["a"].localPosition);
            Assert.Equal(new Vector3(0f, -20f, 0f), kids["b"].localPosition);

            grid.sorting = UIGrid.Sorting.Alphabetic;
            grid.repositionNow = true;
            EngineHost.RunFrame(0.1f);
            Assert.Equal(new[] { "a", "b", "c" }, grid.GetChildList().ConvertAll(t => t.name).ToArray());
            Assert.Equal(new Vector3(10f, 0f, 0f), kids["b"].localPosition);
            Assert.Equal(new Vector3(0f, -20f, 0f), kids["c"].localPosition);
        }

        [Fact]
        public void TweenReachesItsEndValueAndFinishesOnce()
        {
            UISprite sprite = Make<UISprite>("Glow");
            TweenColor tween = UITweener.Begin<TweenColor>(sprite.gameObject, 0.5f);
            tween.from = Color.white;
            tween.to = Color.red;
            int finished = 0;
            EventDelegate.Add(tween.onFinished, () => finished++);

            EngineHost.RunFrames(3, 0.1f);
            Assert.NotEqual(Color.red, sprite.color);
            Assert.Equal(0, finished);

            EngineHost.RunFrames(20, 0.1f);
            Assert.Equal(Color.red, sprite.color);
            Assert.Equal(1, finished);
            Assert.False(tween.enabled);
        }
    }
}
