/*
 * Registers uSpriteObj instances by name inside named groups, and parents them under a single root
 * GameObject found in or added to the active scene. Registering creates a group on demand, while
 * lookup and removal use PeekGroupDic and only log an error when the group or name is absent.
 * Removal destroys the object's GameObject and drops its entry. Methods without a group argument
 * act on "DefaultGroup".
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Sc {
    public class uSpriteObjBank {
        // root-gameobject-name of uSpriteObj.
        public const string C_RootGameObjectName = "uSpriteObjBank";
        // default-group-name of uSpriteObj.
        public const string C_DefaultGroup = "DefaultGroup";


        // instance of root-gameobject.
        private static GameObject s_root = null;
        private static GameObject root {
            get {
                return GetRootGameObject();
            }
        }

        // register to default-group.
        public static bool Regist(uSpriteObj _sobj) {
            return RegistAt(C_DefaultGroup, _sobj);
        }
        // register to spacified-group.
        public static bool RegistAt(string _group_name, uSpriteObj _sobj) {
            var dic = GetGroupDic(_group_name);

            // Keyed by the uSpriteObj's name. The same name may exist in different groups, but a
            // second one in the same group is rejected and the result of the error log is
            // returned.
            var name = _sobj.name;
            if(dic.ContainsKey(name)) {
                return s_log.Error("Regist", "same name exists. spriteobj-name=" + name);
            }
            dic[name] = _sobj;
            // Reading root can find or create the root GameObject, so registering also guarantees
            // the root exists.
            _sobj.transform.parent = root.transform;

            return true;
        }

        // get from default-group.
        public static uSpriteObj Get(string _name) {
            return GetFrom(C_DefaultGroup, _name);
        }
        // get from spacified-group.
        public static uSpriteObj GetFrom(string _group_name, string _name) {
            var dic = PeekGroupDic(_group_name);
            if(dic == null) {
                s_log.Error("Get", "group not exist. group-name=" + _group_name);
                return null;
            }
            if(!dic.ContainsKey(_name)) {
                s_log.Error("Get", "spriteobj not exist. name=" + _name);
                return null;
            }
            return dic[_name];
        }

        // remove from default-group.
        public static void Remove(string _name) {
            RemoveAt(C_DefaultGroup, _name);
        }
        // remove from spacified-group.
        public static void RemoveAt(string _group_name, string _name) {
            var dic = PeekGroupDic(_group_name);
            if(dic == null) {
                s_log.Error("Remove", "group not exist. group-name=" + _group_name);
                return;
            }
            if(!dic.ContainsKey(_name)) {
                s_log.Error("Remove", "spriteobj not exist. name=" + _name);
                return;
            }
            // Unity's Object.Destroy takes effect later in the frame, but the entry is removed
            // from the dictionary at once.
            Object.Destroy(dic[_name].gameObject);
            dic.Remove(_name);
        }

        // remove specified-group.
        public static void RemoveGroup(string _group_name) {
            var dic = PeekGroupDic(_group_name);
            if(dic == null) {
                return;
            }
            // The dictionary is not changed inside this loop; the whole group is dropped only
            // after every GameObject is destroyed.
            foreach(var name in dic.Keys) {
                Object.Destroy(dic[name].gameObject);
            }
            i_group_dic.Remove(_group_name);
        }

        // remove all group.
        public static void RemoveAll() {
            // The keys are copied first because RemoveGroup removes entries from i_group_dic, and
            // enumerating its live Keys during that would throw.
            var group_names = i_group_dic.Keys.ToArray();
            foreach(var group_name in group_names) {
                RemoveGroup(group_name);
            }
        }


        // get root-object
        private static GameObject GetRootGameObject() {
            // find root-gameobject.
            if(s_root == null) {
                // Searches only the root objects of the active scene. A cached root that Unity has
                // destroyed compares equal to null, so the search runs again.
                var root_objects = SceneManager.GetActiveScene().GetRootGameObjects();
                foreach(var o in root_objects) {
                    if(o.name == C_RootGameObjectName) {
                        s_root = o;
                        break;
                    }
                }
            }

            // if root-gameobject not exist, make new one.
            if(s_root == null) {
                // A new GameObject is placed in the active scene, so later lookups find it through
                // the cache.
                s_root = new GameObject(C_RootGameObjectName);
            }

            return s_root;
        }

        // get dictionary of spacified-group.
        private static Dictionary<string, uSpriteObj> GetGroupDic(string _group_name) {
            // Creates an empty group on first use. For example, the first RegistAt("enemies", …)
            // adds the "enemies" group.
            if(!i_group_dic.ContainsKey(_group_name)) {
                i_group_dic.Add(_group_name, new Dictionary<string, uSpriteObj>());
            }
            return i_group_dic[_group_name];
        }
        // get dictionary of spacified-group.
        private static Dictionary<string, uSpriteObj> PeekGroupDic(string _group_name) {
            if(!i_group_dic.ContainsKey(_group_name)) {
                return null;
            }
            return i_group_dic[_group_name];
        }
        

        static LogWriter s_log = LogWriter.Create(null, "uSpriteObjBank");
        
        /// <summary>
        /// Static, so groups and entries persist across scene changes, while their GameObjects may
        /// not.
        /// </summary>
        static Dictionary<string, Dictionary<string, uSpriteObj>> i_group_dic = new Dictionary<string, Dictionary<string, uSpriteObj>>();
    }
}
