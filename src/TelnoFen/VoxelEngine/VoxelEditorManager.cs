/*
 * Runs an in-game voxel editor from keyboard input. On each update it casts a selector ray from
 * the player camera, then lets keys resize or move the selection, fill, clear or replace its
 * voxels, copy it into a VoxelBoxHolder, rotate or mirror that box, and paste it back. Copied
 * boxes are saved to and loaded from .mcb files in a VoxelBoxes folder through a load/save window,
 * whose callbacks are wired once the window exists. holder_ and the selector's RegionHolded flag
 * are the shared state: copying or loading sets the flag, which switches the keypad keys from
 * reshaping the selection to transforming the held box. A separate fixed-size stack of boxes is
 * kept by push and pop.
 */
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.GameStates;
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TelnoFen.VoxelEngine
{
    public class VoxelEditorManager
    {
        private const string VoxelBoxDirectory = "VoxelBoxes";
        private const string VoxelBoxExtension = "mcb";

        /// <summary>
        /// Fixed-capacity stack of limit_ slots; pointer_ is both the number of pushed boxes and
        /// the index of the next free slot, and only push and pop change them.
        /// </summary>
        private VoxelBoxHolder[] stack_;
        private int pointer_;
        private int limit_ = 140;

        /// <summary>
        /// The one box that PageUp copies into, PageDown pastes from, Save serializes and Load
        /// fills; it persists across frames until a Tab-click clears it.
        /// </summary>
        VoxelBoxHolder holder_;

        private VoxelSandbox voxelSandbox_;
        private VoxelManager voxelManager_;
        private VoxelSelector voxelSelector_;
        private CameraManager cameraManager_;
        private NGUIManager NGUIManager_;

        private string path;

        private VoxelInteraction voxelInteraction_;
        /// <summary>
        /// Voxel id that End replaces; it starts at 1 and is then set by Home, or by each End to
        /// the id it just wrote.
        /// </summary>
        private ushort replaceVoxel = 1;

        /// <summary>
        /// Stays true until update first finds the load/save window and wires it.
        /// </summary>
        private bool NeesInit = true;

        public VoxelEditorManager(VoxelInteraction voxelInteraction)
        {
            voxelInteraction_ = voxelInteraction;
            SingletonManager.Get<VoxelSandbox>(out voxelSandbox_);
            SingletonManager.Get<VoxelManager>(out voxelManager_);
            SingletonManager.Get<CameraManager>(out cameraManager_);
            SingletonManager.Get<NGUIManager>(out NGUIManager_);

            stack_ = new VoxelBoxHolder[limit_];
            holder_ = new VoxelBoxHolder();
            voxelSelector_ = new VoxelSelector();

            // Application.dataPath ends in the Assets folder, so removing that trailing "Assets" puts
            // the box folder beside it at the project or data root.
            path = Path.Combine(Regex.Replace(Application.dataPath, "Assets$", string.Empty), VoxelBoxDirectory);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Yields null while the sandbox has no PlayerWindowsManager, which is why update checks it
        /// before every use.
        /// </summary>
        private LoadSaveVoxelBoxesWindow voxelBoxesWindow_
        {
            get
            {
                if (voxelSandbox_.PlayerWindowsManager == null)
                    return null;
                return voxelSandbox_.PlayerWindowsManager.loadSaveVoxelBoxesWindow;
            }
        }

        /// <summary>
        /// Hooks Load and Save up as the window's file callbacks and lists the full paths of the
        /// files in the box folder. It dereferences voxelBoxesWindow_ without a null check, so it
        /// must run only once the window exists.
        /// </summary>
        public void InitLoadSave()
        {
            voxelBoxesWindow_.loadFile = Load;
            voxelBoxesWindow_.saveFile = Save;
            voxelBoxesWindow_.SetItems(Directory.GetFiles(path));
        }

        /// <summary>
        /// Returns 0 when the hand articul is not in ContentMap.Artikuls, so Insert then empties
        /// the region exactly as Delete does.
        /// </summary>
        public ushort GetVoxelAtHand()
        {
            if (ContentMap.Artikuls.TryGetValue(voxelInteraction_.HandArticulId, out ArtikulsEntries entry))
                return (ushort)entry.voxel_id;
            return 0;
        }

        /// <summary>
        /// Casts from the player camera's position along its forward vector; a null result means
        /// nothing was hit. update calls this every frame, and HandleClick calls it while L is
        /// held.
        /// </summary>
        public RaycastHit? SelectorHit()
        {
            return voxelSelector_.Raycast(cameraManager_.PlayerCamera.transform.position, cameraManager_.PlayerCamera.transform.forward);
        }

        /// <summary>
        /// A Tab-click on a voxel with a nonzero value moves the selector to that voxel, drops the
        /// held state and empties holder_. The result is true only while L is held and the selector
        /// ray hits; the Tab branch on its own returns false.
        /// </summary>
        public bool HandleClick(VoxelEventArgs Full)
        {
            if (Input.GetKey(KeyCode.Tab) && Full != null && Full.Voxel.Value != 0)
            {
                voxelSelector_.SetPosition(Full.GlobalKey);
                voxelSelector_.RegionHolded = false;
                holder_.Clear();
            }
            if (Input.GetKey(KeyCode.L))
            {
                if (SelectorHit().HasValue)
                    return true;
            }
            return false;
        }

        public void update()
        {
            // The window may not exist yet when the constructor runs, so the wiring is retried
            // each frame until the window appears, and then never again.
            if (NeesInit)
                if (voxelBoxesWindow_ != null)
                {
                    NeesInit = false;
                    InitLoadSave();
                }
            RaycastHit? hit = SelectorHit();
            voxelSelector_.HiLight(hit.HasValue);
            if (hit.HasValue)
            {
                // Without a held box, Keypad1 and Keypad4 expand or constrict the selection at the
                // hit. With a held box they pull or push it, and the rotate and mirror keys below
                // act on holder_.
                if (!voxelSelector_.RegionHolded)
                {
                    if (Input.GetKeyDown(KeyCode.Keypad1))
                    {
                        voxelSelector_.Expand(hit.Value);
                    }
                    if (Input.GetKeyDown(KeyCode.Keypad4))
                    {
                        voxelSelector_.Constrict(hit.Value);
                    }
                }
                else
                {
                    if (Input.GetKeyDown(KeyCode.Keypad1))
                    {
                        voxelSelector_.Pull(hit.Value);
                    }
                    if (Input.GetKeyDown(KeyCode.Keypad4))
                    {
                        voxelSelector_.Push(hit.Value);
                    }
                    // Face index taken from the hit normal. In all three switches, the pairs 0/1,
                    // 2/3 and 4/5 select the X, Y and Z axis respectively.
                    int side = VoxelSelector.GetSideByNormal(hit.Value.normal);
                    if (Input.GetKeyDown(KeyCode.Keypad2))
                    {
                        switch (side)
                        {
                            case 0:
                                holder_.RotateXplus90();
                                break;
                            case 1:
                                holder_.RotateXminus90();
                                break;
                            case 2:
                                holder_.RotateYplus90();
                                break;
                            case 3:
                                holder_.RotateYminus90();
                                break;
                            case 4:
                                holder_.RotateZplus90();
                                break;
                            case 5:
                                holder_.RotateZminus90();
                                break;
                        }
                    }
                    // Each pair of cases is swapped relative to Keypad2, so the two keys turn the
                    // box in opposite directions. For example, on side 0 Keypad2 calls
                    // RotateXplus90 while Keypad5 calls RotateXminus90.
                    if (Input.GetKeyDown(KeyCode.Keypad5))
                    {
                        switch (side)
                        {
                            case 1:
                                holder_.RotateXplus90();
                                break;
                            case 0:
                                holder_.RotateXminus90();
                                break;
                            case 3:
                                holder_.RotateYplus90();
                                break;
                            case 2:
                                holder_.RotateYminus90();
                                break;
                            case 5:
                                holder_.RotateZplus90();
                                break;
                            case 4:
                                holder_.RotateZminus90();
                                break;
                        }
                    }
                    // Mirrors along the axis of the face pair that was hit; for example, side 3
                    // mirrors Y.
                    if (Input.GetKeyDown(KeyCode.Keypad0))
                    {
                        switch (side)
                        {
                            case 0:
                            case 1:
                                holder_.MirrorX();
                                break;
                            case 2:
                            case 3:
                                holder_.MirrorY();
                                break;
                            case 4:
                            case 5:
                                holder_.MirrorZ();
                                break;
                        }
                    }
                }
            }
            if (Input.GetKeyDown(KeyCode.KeypadMultiply))
            {
                // Both calls run on the same key press, first with corner 0,0,0 and then with
                // 255,255,255.
                voxelSelector_.SetPosition(new VoxelKey(0, 0, 0));
                voxelSelector_.SetPosition(new VoxelKey(255, 255, 255));
            }
            // Clears the region by filling it with voxel id 0.
            if (Input.GetKeyDown(KeyCode.Delete))
            {
                voxelManager_.FillRegion(voxelSelector_.region, 0);
            }
            // Copies the selected region into holder_ and marks it held, which switches the keypad
            // keys into transform mode from the next frame on.
            if (Input.GetKeyDown(KeyCode.PageUp))
            {
                voxelSelector_.RegionHolded = true;
                // The size passed is max minus min, which is one less than the block count on each
                // axis; SetScale below subtracts 1 from holder_.scale to size the selector the same way.
                holder_.GetFrom(voxelManager_, voxelSelector_.region.min, voxelSelector_.region.max - voxelSelector_.region.min);
            }
            // While a box is held, the selector is re-scaled every frame from holder_.scale, so
            // any change to that scale shows up on the next update.
            if (holder_.Filled)
            {
                voxelSelector_.SetScale(holder_.scale - new VoxelKey(1, 1, 1));
                if (Input.GetKeyDown(KeyCode.PageDown))
                {
                    // Both branches paste at region.min; holding Shift passes false instead of
                    // true as the last argument of SetTo.
                    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                        holder_.SetTo(voxelManager_, voxelSelector_.region.min, false);
                    else
                        holder_.SetTo(voxelManager_, voxelSelector_.region.min, true);
                }
                // save
                if (Input.GetKeyDown(KeyCode.KeypadPlus) && voxelBoxesWindow_ != null)
                {
                    // ShowSave puts the window into save mode, and ShowLoadSaveVoxelWindow is
                    // called only if the window is not already visible.
                    voxelBoxesWindow_.ShowSave();
                    if (!voxelBoxesWindow_.Visible)
                        voxelSandbox_.PlayerWindowsManager.ShowLoadSaveVoxelWindow();
                }
            }
            if (Input.GetKeyDown(KeyCode.Home))
            {
                replaceVoxel = GetVoxelAtHand();
            }
            // Each End replaces the last id with the hand id and then remembers the new one, so
            // presses chain. For example, with replaceVoxel at 1 and a hand id of 5,
            // ReplaceRegion(region, 1, 5) runs; a later End with a hand id of 7 then replaces 5
            // with 7.
            if (Input.GetKeyDown(KeyCode.End))
            {
                ushort newVoxel = GetVoxelAtHand();
                voxelManager_.ReplaceRegion(voxelSelector_.region, replaceVoxel, newVoxel);
                replaceVoxel = newVoxel;
            }
            // Fills the region with the hand voxel id, which is 0 when the hand item has no
            // ContentMap entry.
            if (Input.GetKeyDown(KeyCode.Insert))
            {
                voxelManager_.FillRegion(voxelSelector_.region, GetVoxelAtHand());
            }
            // load
            if (Input.GetKeyDown(KeyCode.KeypadMinus) && voxelBoxesWindow_ != null)
            {
                // Re-reads the folder before showing the load list, so files saved since the last
                // refresh appear.
                voxelBoxesWindow_.SetItems(Directory.GetFiles(path));
                voxelBoxesWindow_.ShowLoad();
                if (!voxelBoxesWindow_.Visible)
                    voxelSandbox_.PlayerWindowsManager.ShowLoadSaveVoxelWindow();
            }
        }

        /// <summary>
        /// Builds the name as a local-time stamp formatted yyyy.MM.dd_HH.mm.ss_, then the given
        /// name, then .mcb, inside the box folder. A failure in Serialize or WriteAllBytes is
        /// logged and shown as a popup instead of being thrown, and the window check afterwards
        /// runs in both cases.
        /// </summary>
        private void Save(string filename)
        {
            Log.Temp("VoxelBox.Save");
            filename = String.Format("{0}{1}.{2}",
                DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss_"),
                filename,
                VoxelBoxExtension);
            filename = Path.Combine(path, filename);
            try
            {
                Byte[] byteArray = holder_.Serialize();
                File.WriteAllBytes(filename, byteArray);
            }
            catch (Exception exc)
            {
                Log.Temp("VoxelBox.Save.Exception: " + exc.ToString());
                NGUIManager_.SetPopUpMessage(
                    "Не удалось сохранить файл " + filename);
            }
            if (voxelBoxesWindow_.Visible)
                voxelSandbox_.PlayerWindowsManager.ShowLoadSaveVoxelWindow();
        }

        /// <summary>
        /// Uses filename as given; the window's items come from Directory.GetFiles, so they already
        /// include the folder. A read or deserialize failure is logged and shown as a popup, and
        /// RegionHolded is set to true even then.
        /// </summary>
        private void Load(string filename)
        {
            Log.Temp("VoxelBox.Load");
            try
            {
                Byte[] byteArray = File.ReadAllBytes(filename);
                holder_.Deserialize(byteArray);
            }
            catch (Exception exc)
            {
                Log.Temp("VoxelBox.Load.Exception: " + exc.ToString());
                NGUIManager_.SetPopUpMessage(
                    "Не удалось загрузить файл " + filename);
            }
            if (voxelBoxesWindow_.Visible)
                voxelSandbox_.PlayerWindowsManager.ShowLoadSaveVoxelWindow();
            voxelSelector_.RegionHolded = true;
        }

        /// <summary>
        /// Stores the box at pointer_ and advances it; once all 140 slots are used it returns false
        /// and stores nothing.
        /// </summary>
        public bool push(VoxelBoxHolder box)
        {
            if (pointer_ < limit_)
            {
                stack_[pointer_] = box;
                pointer_++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the slot at pointer_, steps down and returns that lower slot without clearing it.
        /// For example, with pointer_ at 2, slot 2 is nulled and stack_[1] is returned. At 0 the
        /// pointer stays put and slot 0 is returned.
        /// </summary>
        public VoxelBoxHolder pop()
        {
            if (pointer_ < limit_)
                stack_[pointer_] = null;
            if (pointer_ > 0)
            {
                pointer_--;
            }
            return stack_[pointer_];
        }
    }
}
