/*
 * Holds one named task parameter: its kind, name, an arbitrary value and a free tag, with the
 * value's runtime type read from whatever value is currently stored.
 */
using System;

namespace ZalreTix.Client.PM.Task
{
    /// <summary>
    /// 任务参数
    /// </summary>
    public class TaskParameter
    {
        /// <summary>
        /// 编写脚本时可以用来定义变量
        /// </summary>
        private object tag;
        /// <summary>
        /// 参数类型
        /// </summary>
        private TaskParameterType parameterType;
        /// <summary>
        /// 参数名称
        /// </summary>
        private string name;
        /// <summary>
        /// 参数值
        /// </summary>
        private object value;

        /// <summary>
        /// 编写脚本时可以用来定义变量
        /// </summary>
        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }
        /// <summary>
        /// 参数类型
        /// </summary>
        public TaskParameterType ParameterType
        {
            get { return parameterType; }
            set { parameterType = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public object Value
        {
            get { return value; }
            set { this.value = value; }
        }
        public Type  ValueType
        {
            get 
            { 
                // ValueType is computed on every read, so it follows later changes to Value; a
                // null Value gives null instead of throwing.
                if (Value == null) return null;
                return Value.GetType(); 
            }
        }
        public TaskParameter()
		{
            // New parameters start with the Item kind until a caller sets ParameterType.
            ParameterType=TaskParameterType.Item;
		}
    }
}
