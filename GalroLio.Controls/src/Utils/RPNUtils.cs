/*
 * Converts an infix formula string to reverse Polish notation using two stacks: an operator stack
 * seeded with the "#" sentinel and an output stack. ConvertToRPN scans left to right. Quoted text
 * and the bracketed constructs $(…), #(…), IF(…), AND(…), NOT(…) and OR(…) are cut out whole.
 * Plain operands run up to the next position GetOperationLevel ranks non-zero, and other operators
 * are placed by rank through JudgeOperator and MoveOperator. All ranks come from
 * GetOperationLevel, so editing a rank changes the output order.
 */
namespace GalroLio.Controls.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GalroLio.Client;
 
internal static class RPNUtils
{

    /// <summary>
    /// Example: "1+2*3" leaves the output stack holding 1, 2, 3, *, + from bottom to top, and the
    /// method returns the string "123*+" together with that stack.
    /// </summary>
    internal static (string,Stack<string> rpnFormula) ConvertToRPN(string expression)
    {
        Stack<string> operatorStack = new Stack<string>();
        // The sentinel ranks -1, below every operator, so JudgeOperator never pops it and the
        // final drain stops at it.
        operatorStack.Push("#");
        Stack<string> numberStack = new Stack<string>();
        // quoteDepth flips between 0 and 1 at each ASCII or typographic double quote, in any
        // pairing. While it is 1, every character is skipped, and quoteIndex records the opening
        // quote for the operand pushed at the closing one.
        int quoteDepth = 0;
        int quoteIndex = 0;
        for (var i = 0; i < expression.Length;)
        {
            if (expression[i] == '"' || expression[i] == '“' || expression[i] == '”')
            {
                if (quoteDepth > 0)
                {
                    quoteDepth--;
                }
                else
                {
                    quoteIndex = i;
                    quoteDepth++;
                }
            }
            if (quoteDepth > 0)
            {
                i++;
                continue;
            }
            // Spaces between tokens are skipped, but spaces inside an operand are kept until the
            // operand is trimmed.
            if (expression[i] == ' ')
            {
                i++;
                continue;
            }
            // 判断当前读取的字符是否是数值或者操作符
            var curLevel = GetOperationLevel(expression.Substring(i));// 当前操作符优先级
            // The body up to the matching ')', with nested parentheses counted, becomes one
            // operand. "$(" goes straight onto the operator stack without a rank check. Example:
            // "$(k)+1" outputs "k$(1+", because the following "+" ranks below "$(" and pops it.
            if (i < expression.Length - 2 && string.Equals(expression.Substring(i, 2),"$(",StringComparison.OrdinalIgnoreCase))
            {
                var indexOfClosing = -1;
                int bracketCount = 0;
                for (var j = i + 2; j < expression.Length; j++)
                {
                    if (expression[j] == '(')
                        bracketCount++;
                    if (expression[j] == ')')
                    {
                        if (bracketCount == 0)
                        {
                            indexOfClosing = j;
                            break;
                        }bracketCount--;
                    }
                }

                if (indexOfClosing < 0)
                {
                    throw new InvalidOperationException("字典表达式语句错误，未发现封闭括号：" + expression);
                }
                operatorStack.Push("$(");
                var dicExp = expression.Substring(i + 2, indexOfClosing - i - 2);
                numberStack.Push(dicExp);
                i = indexOfClosing + 1;
                continue;
            }
            else if (i < expression.Length - 3 && string.Equals(expression.Substring(i, 3), "if(",StringComparison.OrdinalIgnoreCase))
            {
                var indexOfClosing = -1;
                int bracketCount = 0;
                for (var j = i + 3; j < expression.Length; j++)
                {
                    if (expression[j] == '(')
                        bracketCount++;
                    if (expression[j] == ')')
                    {
                        if (bracketCount == 0)
                        {
                            indexOfClosing = j;
                            break;
                        }bracketCount--;
                    }
                }

                if (indexOfClosing < 0)
                {
                    throw new InvalidOperationException("IF语句错误，未发现封闭括号：" + expression);
                }var parameters = ParseIfExpression(expression.Substring(i+3, indexOfClosing-i-3));
                if (parameters.Count != 3)
                {
                    throw new GalroLioException($"IF表达式{expression}只支持3个输入，当前有{parameters.Count}个输入！");
                }
                operatorStack.Push("IF");
                foreach (var p in parameters)
                {
                    numberStack.Push(p);
                }
                
                i = indexOfClosing + 1;
                continue;
            }
            else if (i < expression.Length - 2 && string.Equals(expression.Substring(i, 2), "#(", StringComparison.OrdinalIgnoreCase))
            {
                var indexOfClosing = -1;
                int bracketCount = 0;
                for (var j = i + 2; j < expression.Length; j++)
                {
                    if (expression[j] == '(')
                        bracketCount++;
                    if (expression[j] == ')')
                    {
                        if (bracketCount == 0)
                        {
                            indexOfClosing = j;
                            break;
                        }bracketCount--;
                    }
                }

                if (indexOfClosing < 0)
                {
                    throw new InvalidOperationException("字典表达式语句错误，未发现封闭括号：" + expression);
                }
                var dicExp = expression.Substring(i + 2, indexOfClosing - i - 2);
                operatorStack.Push("%(");
                numberStack.Push(dicExp);
                i = indexOfClosing + 1;
                continue;
            }
            // The operator is the first three characters as written, so "and(" yields "and". The
            // operand is "L" plus the text from '(' through ')'. Example: "AND(a,b)" pushes
            // operand "L(a,b)" and operator "AND".
            if (i < expression.Length - 4 && (string.Equals(expression.Substring(i, 4),"AND(",StringComparison.OrdinalIgnoreCase) ||
                                              string.Equals(expression.Substring(i, 4),"NOT(", StringComparison.OrdinalIgnoreCase)))
            {
                var indexOfClosing = -1;
                int bracketCount = 0;
                for (var j = i + 4; j < expression.Length; j++)
                {
                    if (expression[j] == '(')
                        bracketCount++;
                    if (expression[j] == ')')
                    {
                        if (bracketCount == 0)
                        {
                            indexOfClosing = j;
                            break;
                        }bracketCount--;
                    }
                }

                if (indexOfClosing < 0)
                {
                    throw new InvalidOperationException(expression.Substring(i, 4)+"语句错误，未发现封闭括号：" + expression);
                }
                operatorStack.Push(expression.Substring(i, 3));
                numberStack.Push("L"+expression.Substring(i+3, indexOfClosing - i -2));
                
                i = indexOfClosing + 1;
                continue;
            }
            // Same scheme as AND and NOT, but the operator is always the uppercase "OR": "or(a,b)"
            // pushes operand "L(a,b)" and operator "OR".
            if (i < expression.Length - 3 && string.Equals(expression.Substring(i, 3),"OR(",StringComparison.OrdinalIgnoreCase))
            {
                var indexOfClosing = -1;
                int bracketCount = 0;
                for (var j = i + 3; j < expression.Length; j++)
                {
                    if (expression[j] == '(')
                        bracketCount++;
                    if (expression[j] == ')')
                    {
                        if (bracketCount == 0)
                        {
                            indexOfClosing = j;
                            break;
                        }bracketCount--;
                    }
                }

                if (indexOfClosing < 0)
                {
                    throw new InvalidOperationException(expression.Substring(i, 3)+"语句错误，未发现封闭括号：" + expression);
                }
                operatorStack.Push("OR");
                numberStack.Push("L"+expression.Substring(i+2, indexOfClosing - i -1));
                
                i = indexOfClosing + 1;
                continue;
            }
            // Operand path. At a closing quote, the quoted text is trimmed and pushed. Otherwise
            // GetCompleteValue gives the operand length, so "ab c+1" yields "ab c" and i moves to
            // '+'.
            if (curLevel == 0)
            {
                if (expression[i] == '"' || expression[i] == '“' || expression[i] == '”')
                {
                    numberStack.Push(expression.Substring(quoteIndex+1, i-quoteIndex-1).Trim());
                    i++;
                }
                else
                {
                    var completeNumberIndex = GetCompleteValue(expression.Substring(i));
                    numberStack.Push(expression.Substring(i, completeNumberIndex).Trim());
                    i += completeNumberIndex;
                }

                continue;
            }
            
            // 如果当前读取的字符是操作符
            
            if (expression[i]=='!' && i > 0 && expression[i+1] == '=' )
            {
                JudgeOperator(operatorStack, numberStack, expression.Substring(i++,2));
            }
            else if (expression[i] == '<' ||expression[i] == '>')
            {
                if (expression[i + 1] == '=')
                {
                    JudgeOperator(operatorStack, numberStack, expression.Substring(i++,2));
                }
                else
                {
                    if (expression[i] == '(') // 左括号,直接入操作符栈
                    
                        operatorStack.Push(expression[i].ToString());
                    else if (expression[i] == ')') // 右括号,弹出操作符栈内的操作符到数值栈内;MoveOperator()
                        MoveOperator(operatorStack, numberStack);
                    else
                    {
                        if (operatorStack.Peek() == "(")
                        {
                            operatorStack.Push(expression[i].ToString());
                        }else
                            JudgeOperator(operatorStack, numberStack, expression[i].ToString());
                    }
                }
            }
            else
            {
                if (expression[i] == '(') // 左括号,直接入操作符栈
                    
                    operatorStack.Push(expression[i].ToString());
                else if (expression[i] == ')') // 右括号,弹出操作符栈内的操作符到数值栈内;MoveOperator()
                    MoveOperator(operatorStack, numberStack);
                else
                {
                    // Rank 10 is a math function. The token is its name up to the next '(', and i
                    // skips the rest of the name so '(' is read next as a barrier. Example:
                    // "sqrt(4)" outputs "4sqrt".
                    var op = curLevel == 10 ? expression.Substring(i, expression.IndexOf('(', i) - i) : expression[i].ToString();
                    if (operatorStack.Peek() == "(")
                    {
                        operatorStack.Push(op);
                    }else
                        JudgeOperator(operatorStack, numberStack, op);
                    i += op.Length - 1;
                }
            }
            i++;
        }
        // Operators are emitted top-first, so the innermost pending operator comes out first. Any
        // "(" left unmatched is emitted as well.
        if (operatorStack.Count != 0) // 操作符栈内还有操作符时,输出到数值栈内
        {
            while (operatorStack.Count != 0 && operatorStack.Peek() != "#")
            {
                numberStack.Push(operatorStack.Pop());
            }
        }
 
        // Stack enumeration runs top to bottom and each token is inserted at the front, so the
        // string reads in emission order with no separators.
        StringBuilder outStr = new StringBuilder();
 
        foreach (string s in numberStack)
            outStr.Insert(0, s);
        return (outStr.ToString(),numberStack);
    }

    /// <summary>
    /// Splits at commas outside parentheses and trims each part; the last part is added on the
    /// final character. "x&gt;1, f(a,b), 0" gives "x&gt;1", "f(a,b)" and "0". A trailing comma adds
    /// an empty part, and bodies under four characters throw.
    /// </summary>
    private static List<string> ParseIfExpression(string condition)
    {
        List<string> parameters = new List<string>();
        int start = 0;
        int bracketCount = 0;

        if (condition.Length < 4)
        {
            throw new GalroLioException("逻辑表达式非法："+condition);
        }
        for (int i = 0; i < condition.Length; i++)
        {
            if (condition[i] == ',' && bracketCount == 0)
            {
                parameters.Add(condition.Substring(start, i - start).Trim());
                start = i + 1;
            }
            else if (condition[i] == '(')
            {
                bracketCount++;
            }
            else if (condition[i] == ')')
            {
                bracketCount--;
            }

            if (i == condition.Length - 1)
            {
                parameters.Add(condition.Substring(start, i - start+1).Trim());
            }
        }

        return parameters;
    }

    /// <summary>
    /// 判断c为什么操作符 如优先级等
    /// = != &lt; &gt; &lt;= &gt;= ---- 1
    /// + - ---- 2
    /// * / ---- 3
    /// ^ ---- 4
    /// AND OR NOT if 及函数只在名称后紧跟“(”时（或本身就是运算符）才算操作符
    /// # ---- -1
    /// ( ---- -1
    /// ) ---- -1
    /// </summary>
    /// <param name="c"></param>
    /// <returns></returns>
    internal static int GetOperationLevel(string c)
        {
            // c is the whole remaining text, so the rules test prefixes and the first match wins.
            // Named constructs rank 11 to 16, above math functions at 10 and above every
            // arithmetic or comparison operator.
            if (IsFunction(c, "AND"))
            {
                return 16;
            }
            if (IsFunction(c, "OR"))
            {
                return 15;
            }
            if (IsFunction(c, "NOT"))
            {
                return 14;
            }
            if (c.StartsWith("$(",StringComparison.OrdinalIgnoreCase))
            {
                return 13;
            }
            if (c.StartsWith("%(",StringComparison.OrdinalIgnoreCase))
            {
                return 12;
            }
            if (IsFunction(c, "if"))
            {
                return 11;
            }
            if (c.StartsWith("!=") || c[0]== '<' || c[0] == '>' || c[0] == '=')
            {
                return 1;
            }
            if (c[0] == '+' || c[0] == '-')
            {
                return 2;
            }
            if (c[0] == '*' || c[0] == '/')
            {
                return 3;
            }
            if (c[0] == '^')
            {
                return 4;
            }
            if (c == "#" || c[0] == '(' || c[0] == ')') // 以 #( 开头的是查表（如IF的参数），按操作数处理
            {
                return -1;
            }
            // Function names match case-sensitively, unlike AND, OR, NOT and if, so in "Sqrt(4)"
            // the name is read as an operand.
            if (new[]{ "arctan", "sqrt", "sin", "cos", "tan", "arcsin", "arccos" }.Any(p=>IsFunction(c, p, StringComparison.Ordinal)))
            {
                return 10;
            }
            else
            {
                return 0;
            }
        }

    /// <summary>
    /// The exact-name form lets tokens already on the operator stack, such as "IF", "OR" or "sqrt",
    /// be ranked when JudgeOperator peeks at them.
    /// </summary>
    private static bool IsFunction(string c, string name, StringComparison comparison = StringComparison.OrdinalIgnoreCase) =>
        c.StartsWith(name + "(", comparison) || string.Equals(c, name, comparison);

    /// <summary>
    /// Returns the length of the leading operand: the first index whose remainder ranks non-zero,
    /// or the whole length if none does; "12.5*x" gives 4. The caller only calls it where index 0
    /// ranks 0, so the result is at least 1.
    /// </summary>
    private static int GetCompleteValue(string formula)
    {
        int completeIndex = formula.Length;
        for (var i = 0; i < formula.Length; i++)
        {
            if (GetOperationLevel(formula.Substring(i)) != 0)
            {
                completeIndex = i;
                break;
            }
        }

        return completeIndex;
    }
 
    /// <summary>
    /// 将操作符栈里的操作符弹出到数值栈内
    /// </summary>
    /// <param name="opStack"></param>
    /// <param name="numStack"></param>
    private static void MoveOperator(Stack<string> opStack, Stack<string> numStack)
    {
        // Emits operators until it removes the nearest "(", which is discarded. With #, (, +, * on
        // the stack, ')' emits * then +.
        string tempStr = opStack.Pop();
        if (tempStr == "(")
        {
            return;
        }
        numStack.Push(tempStr);
        MoveOperator(opStack, numStack);
    }
 
    /// <summary>
    /// 判断栈顶运算符和head的优先级大小,如果栈顶优先级小 则push到opstack等待下一次弹出
    /// 否则将弹出栈顶运算符放到数值栈中
    /// </summary>
    /// <param name="opStack"></param>
    /// <param name="numstack"></param>
    /// <param name="x"></param>
    private static void JudgeOperator(Stack<string> opStack, Stack<string> numstack, string x)
    {
        // Pops while the top ranks the same or higher, so equal ranks leave left to right: "8-3-1"
        // outputs "83-1-".
        int xLevel = GetOperationLevel(x);
        int topOpLevel = GetOperationLevel(opStack.Peek());
        if (xLevel > topOpLevel || numstack.Peek() == "(")
        {
            opStack.Push(x);
            return ;
        }
        numstack.Push(opStack.Pop());
        JudgeOperator(opStack, numstack, x);
    }
 
 
}
